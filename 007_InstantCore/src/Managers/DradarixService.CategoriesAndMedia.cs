/*
 * Implements the category and media calls of the service against a REST backend. Each public
 * method first checks for an internet connection, then sends one request through the shared
 * _restManager and reads fields from the dynamic reply. Any exception raised inside the try block
 * becomes a FAILED InstantResult that carries that exception, so callers read success or failure
 * from the returned status.
 */
using InstantCore.Search.Models;
using InstantCore.Support;
using System;
using System.Collections.Generic;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
        public InstantResult GetCategories(CategoryModelSearchCriteria searchModel, out List<InstantCategory> categories, out int total)
        {
            var result = new InstantResult();
            // The out values are set before the try block, so every exit leaves them defined: an
            // empty list and zero unless the server supplies values.
            categories = new List<InstantCategory>();
            total = 0;

            try
            {
                // No internet
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // Wraps the criteria in an anonymous object, so the JSON body nests them under a
                // "searchModel" property.
                var body = Newtonsoft.Json.JsonConvert.SerializeObject(new { searchModel });

                // Get available categories
                if (_restManager.PostJSON("admin/MPConfigWeb/Category/Categories", body, ResultType.JSON, out RestResult submitResult) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", submitResult.Error);

                // The transport and the server's reported status are checked separately.
                // NO_ITEM_FIND is passed back with no error, leaving the empty list and zero
                // total.
                if (submitResult.Status != InstantStatus.SUCCESS)
                {
                    if (submitResult.Status == InstantStatus.NO_ITEM_FIND)
                    {
                        result.Status = submitResult.Status;
                        return result;
                    }
                    InstantError.Throw("OPERATION_ERROR", submitResult.Error);
                }

                if (submitResult.Result.Categories != null)
                {
                    categories = submitResult.Result.Categories.ToObject<List<InstantCategory>>();
                }

                if (submitResult.Result.Total != null)
                {
                    // Total comes from the dynamic reply and is cast to int here.
                    total = (int)submitResult.Result.Total;
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        public InstantResult GetCategory(int oid, out InstantCategory category)
        {
            var result = new InstantResult();
            category = null;

            try
            {
                // No internet
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                var url = APICalls.GetCategory(oid);

                // The 5000 is passed to Get along with false.
                if (_restManager.Get(url, ResultType.JSON, out RestResult getResult, 5000, false) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", getResult.Error);

                if (getResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", getResult.Error);

                // A reply that succeeds but has no Category is still treated as an error, so a
                // SUCCESS result always comes with a category set.
                if (getResult.Result.Category != null)
                {
                    category = getResult.Result.Category.ToObject<InstantCategory>();
                }
                else
                {
                    InstantError.Throw("NO_COMPANY");
                }

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }

        public InstantResult UploadMedia(ref InstantMedia media, string tableName)
        {
            var result = new InstantResult();
            RestResult submitResult;

            try
            {
                // No internet
                if (!RESTManager.CheckForInternet())
                    return NoConnection();

                // Both checks run before any request, so a missing file name or missing data fails
                // without contacting the server.
                if (string.IsNullOrEmpty(media.FileName))
                    InstantError.Throw("MISSING_FILENAME");

                if (media.Data == null)
                    InstantError.Throw("MISSING_FILE_DATA");

                // Falls back to GUEST_TOKEN when no access token is present. APICalls fills in the
                // URL and headers for the given table.
                APICalls.UploadMedia(tableName, out string url, out Dictionary<string, string> headers, _accessToken ?? GUEST_TOKEN);

                // Sends the bytes under the form field name "attachments".
                if (_restManager.UploadFile(url, media.Data, media.FileName, "attachments", out submitResult, headers) != InstantStatus.SUCCESS)
                    InstantError.Throw("SERVER_ERROR", submitResult.Error);

                if (submitResult.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", submitResult.Error);

                // This third check reads the status inside the reply body, which can fail even
                // when the transport and outer status succeeded.
                if (submitResult.Result.Status != InstantStatus.SUCCESS)
                    InstantError.Throw("OPERATION_ERROR", submitResult.Error);

                // Takes the first initialPreview entry as the link. Because media is passed by
                // ref, the caller's object receives this link. An empty array raises an exception
                // here, which the catch turns into a FAILED result.
                media.HyperLink = submitResult.Result.initialPreview[0];

                result.Status = InstantStatus.SUCCESS;
                return result;
            }
            catch (Exception ex)
            {
                result.Error = ex;
                result.Status = InstantStatus.FAILED;
                return result;
            }
        }
    }
}
