/*
 * Builds the lists of name/value datafield items for login, project create and delete, file
 * upload, receiver assignment, file delete and project attachment listing, and tests whether a URL
 * answers. Each text value goes through Base64Encode, which base64-encodes its UTF-8 bytes. File
 * content is the exception: it is base64-encoded straight from its bytes. The upload package draws
 * its Type and Date values from GetTypeFileToUpload and GetDateFormat. All methods are static and
 * hold no shared state, so they may be called in any order.
 */
using SolnoNex.RalroNoService;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;

namespace SolnoNex.Helpers
{
    public class RealBimHelper
    {
        /// <summary>
        /// UTF-8 bytes are base64-encoded, so "ab" becomes "YWI=". Non-ASCII characters take
        /// several bytes each before encoding.
        /// </summary>
        public static string Base64Encode(string plainText)
        {
            return System.Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(plainText));
        }

        public static string Base64Decode(string base64EncodedData)
        {
            // The inverse of Base64Encode: FromBase64String throws a FormatException on input that
            // is not valid base64.
            byte[] base64EncodedBytes = System.Convert.FromBase64String(base64EncodedData);
            return System.Text.Encoding.UTF8.GetString(base64EncodedBytes);
        }

        /// <summary>
        /// Both credentials are encoded the same way, exactly as passed in. The name strings are
        /// the keys the receiving side reads.
        /// </summary>
        public static List<datafield> CreatePackageLogin(string csLogin, string csPassword)
        {
            List<datafield> cItems = new List<datafield>() {
                new datafield()
                {
                    name = "username",
                    value = Base64Encode(csLogin)
                },
                new datafield()
                {
                    name = "passwordMD5",
                    value = Base64Encode(csPassword)
                }
            };
            
            return cItems;
        }

        /// <summary>
        /// The DateType value is always the fixed text "free", whatever project is created.
        /// </summary>
        public static List<datafield> CreatePackageCreateProject(string csProjectName)
        {
            List<datafield> cItems = new List<datafield>() {
                new datafield()
                {
                    name = "ProjectTitle",
                    value = Base64Encode(csProjectName)
                },
                new datafield()
                {
                    name = "DateType",
                    value = Base64Encode("free")
                }
            };

            return cItems;
        }

        /// <summary>
        /// The id is sent as its decimal text with no range check, so -3 travels as "-3".
        /// </summary>
        public static List<datafield> CreatePackageDeleteProject(int nProjectId)
        {
            List<datafield> cItems = new List<datafield>() {
                new datafield()
                {
                    name = "ProjectId",
                    value = Base64Encode(nProjectId.ToString())
                }
            };

            return cItems;
        }

        /// <summary>
        /// Comparison is exact and case-sensitive on an extension that includes the leading dot.
        /// ".PDF" or "pdf" therefore falls to the exception, as does an empty string.
        /// </summary>
        public static string GetTypeFileToUpload(string csFileNameExt)
        {
            string csTypeCode = string.Empty;
            if(csFileNameExt == ".doc" || csFileNameExt == ".docx" || csFileNameExt == ".rtf")
            {
                csTypeCode = "10000005"; //word
            }
            else if (csFileNameExt == ".xls" || csFileNameExt == ".xlsx")
            {
                csTypeCode = "10000006"; //excel
            }
            else if (csFileNameExt == ".pdf")
            {
                csTypeCode = "10000009"; //pdf
            }
            else
            {
                throw new Exception("Not existent type");
            }

            return csTypeCode;
        }

        public static string GetDateFormat(DateTime cDate)
        {
            // The "d" format uses the ShortDatePattern, so overriding it on this culture gives
            // zero-padded year-month-day. Day 5 of month 3 ends in "-03-05", regardless of the
            // machine's culture.
            CultureInfo provider = new CultureInfo("en-US");
            provider.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
            return cDate.ToString("d", provider);
        }

        public static List<datafield> CreatePackageUploadFile(int nProjectId, string csFilenameNoExt, string csFileNameExt, byte[] cFileContent, DateTime cDate)
        {
            // Checked first, so an id of 0 or below throws before the extension is examined.
            if(nProjectId <= 0)
            {
                throw new Exception("Custom error: Invalid project id");
            }
            try
            {
                // Resolved before the list is built, so an unsupported extension throws and no
                // partial package is returned.
                string csType = GetTypeFileToUpload(csFileNameExt);

                List<datafield> cItems = new List<datafield>() {
                    new datafield()
                    {
                        name = "ProjectId",
                        value = Base64Encode(nProjectId.ToString())
                    },
                    new datafield()
                    {
                        name = "FileName",
                        value = Base64Encode(csFilenameNoExt)
                    }
                };

                // Encoded from raw bytes instead of through Base64Encode, because the content is
                // binary, not text. InsertLineBreaks adds a line break every 76 output characters.
                cItems.Add(new datafield()
                {
                    name = "FileBytes",
                    value = System.Convert.ToBase64String(cFileContent, Base64FormattingOptions.InsertLineBreaks)
                });
                cItems.Add(new datafield()
                {
                    name = "Date",
                    value = Base64Encode(RealBimHelper.GetDateFormat(cDate))
                });
                cItems.Add(new datafield()
                {
                    name = "Type",
                    value = Base64Encode(csType)
                });
                return cItems;
            }
            catch (Exception)
            {
                throw;
            }
        }

        public static List<datafield> CreatePackageSetReceiversForUpload(int nResourceId, List<int> cReceveirOIds, bool bSentEmailNotification)
        {
            List<datafield> cItems = new List<datafield>();

            string csIds = string.Empty;
            // Each id is followed by a comma, so [4, 7] gives "4,7," with a trailing comma. An
            // empty list gives an empty Ids value, and a null list throws in the foreach.
            foreach (int nId in cReceveirOIds)
            {
                csIds += (nId + ",");
            }

            cItems = new List<datafield>() {
                    new datafield()
                    {
                        name = "ResourceId",
                        value = Base64Encode(nResourceId.ToString())
                    },
                    new datafield()
                    {
                        name = "Type",
                        value = Base64Encode("c") //always c
                    },
                    new datafield()
                    {
                        name = "Ids",
                        value = Base64Encode(csIds)
                    }
                };

            // The flag is sent as the text "1" or "0".
            int nNotify = 0;
            if (bSentEmailNotification)
            {
                nNotify = 1;
            }

            cItems.Add(
                    new datafield()
                    {
                        name = "Notify",
                        value = Base64Encode(nNotify.ToString()) //set 1 or 0
                    }
                );

            return cItems;
        }
        

        public static List<datafield> CreatePackageDeleteFile(int nResourceId)
        {
            List<datafield> cItems = new List<datafield>() {
                new datafield()
                {
                    name = "ResourceId",
                    value = Base64Encode(nResourceId.ToString())
                }
            };

            return cItems;
        }

        /// <summary>
        /// Same single ProjectId field as the delete-project package; only the caller's use of it
        /// differs.
        /// </summary>
        public static List<datafield> CreatePackageGetAllegatiByProject(int nProjectId)
        {
            List<datafield> cItems = new List<datafield>() {
                new datafield()
                {
                    name = "ProjectId",
                    value = Base64Encode(nProjectId.ToString())
                }
            };

            return cItems;
        }

        /// <summary>
        /// Returns true only when the response comes back with status OK, and csMess then stays
        /// empty. A failed request or error status raised as an exception is caught, and its
        /// message goes into csMess.
        /// </summary>
        public static bool CheckConnection(string csUrl, out string csMess)
        {
            csMess = string.Empty;
            try
            {
                // The using block disposes the response, releasing the connection, on every path
                // out of the block.
                using (HttpWebResponse response = (HttpWebResponse)WebRequest.Create(csUrl).GetResponse())
                {
                    if(response == null || response.StatusCode != HttpStatusCode.OK)
                    {
                        csMess = $"Status code: {response.StatusCode.ToString()} {response.StatusDescription}";
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                csMess = ex.Message;
                return false;
            }

            return true;
        }
    }
}
