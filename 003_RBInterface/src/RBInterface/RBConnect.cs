/*
 * Wraps a SOAP client for the service in static methods, most of which report RBStatus codes
 * instead of throwing. The service address is built from ServiceHost and a serial read from the
 * current user's registry. Connect logs in once and keeps the client and the IsConnected flag in
 * static fields, which the project, file and date requests then use. DoWizard chains the steps:
 * connect with the credentials in RBDocument, ask for new ones through a dialog on failure,
 * persist them, then let the user pick a project and a date slot. Requests pack their parameters
 * as base64-encoded name/value datafields, and most treat a response state of "0" as success.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using RealBimInterface.Object;
using Microsoft.Win32;
using RealBimInterface;
using SolnoNex.Soap;
using SolnoNex.Helpers;
using SolnoNex.RalroNoService;
namespace RBInterface
{
    /// <summary>
    /// Connection utility
    /// </summary>
    public static class RBConnect
    {
        #region Private Fields
        /// <summary>
        /// Registry path under HKEY_CURRENT_USER whose KEY_CODE_SERIAL value GetSerial reads.
        /// </summary>
        private const String ANLIC_KEY          = @"SOFTWARE\Melbelix Group\Serial\CurrentVersion";
        private const String KEY_CODE_SERIAL          = "QSerial";
        private const String KEY_QOUT                 = "QOut";
        private const String REGISTRY_PATH_CUSTOMER_GUID = @"SOFTWARE\Melbelix Group\Serial\CurrentVersion\CustomerGUID";
        private const String KEY_CUSTOMER_GUID = "GUID";
        private const String KEY_PRODUCT_CODE_FOR_HRD_KEY = "CodeProductForHrdKey";
        private const String KEY_HRD_KEY = "HrdKey";

        /// <summary>
        /// Created by Connect and reused by every later request. It is null until Connect runs, and
        /// Disconnect does not clear it.
        /// </summary>
        private static bim_wsdlPortTypeClient m_cCurrentClient = null;
        /// <summary>
        /// Set from the ErrorMessage of a response with a non-zero state, or from a settings
        /// exception. Exceptions in the request methods leave it unchanged.
        /// </summary>
        private static String                 m_csErrorStatus = String.Empty;
        #endregion

        /// <summary>
        /// Current status on RealBIM
        /// </summary>
        internal static Boolean IsConnected { get; private set; } = false;

        /// <summary>
        /// Last error message of the service, shown by the login dialog
        /// </summary>
        internal static String ErrorStatus => m_csErrorStatus;

        /// <summary>
        /// Host and port of the service, {0} is the serial: set it to reach another server
        /// </summary>
        public static String ServiceHost { get; set; } = "{0}.bimhost.example:443";

        /// <summary>
        /// Service description url
        /// </summary>
        /// <returns></returns>
        internal static String GetUrlBase()
        {
            return "https://" + String.Format(ServiceHost, RBConnect.GetSerial()) + "/realbim/services?wsdl";
        }

        /// <summary>
        /// Default url settings
        /// </summary>
        /// <returns></returns>
        internal static String GetUrl()
        {
            return "https://" + String.Format(ServiceHost, RBConnect.GetSerial()) + "/realbim";
        }

        /// <summary>
        /// Return current serial
        /// </summary>
        /// <returns></returns>
        public static string GetSerial()
        {
            // Stays empty when the key or value is missing; the {0} placeholder then becomes
            // empty.
            string retval = "";

            try
            {
                RegistryKey baseRegistryKey = Registry.CurrentUser;
                RegistryKey subKey = baseRegistryKey.OpenSubKey(ANLIC_KEY);
                if (subKey != null)
                {
                    retval = Convert.ToString(subKey.GetValue(KEY_CODE_SERIAL, string.Empty));
                }

            }
            catch
            {
                // Any registry failure is replaced by a generic exception that does not carry the
                // original one.
                throw new Exception("Can't find valid serial!");
            }

            return retval;
        }

        /// <summary>
        /// Disconnect from service
        /// </summary>
        /// <returns></returns>
        internal static RBStatus Disconnect()
        {
            // IsConnected is reset only if the library call returns normally; if it throws, the
            // flag stays true and eError is returned.
            try
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
                IsConnected = false;
            }
            catch (Exception ex)
            {
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }

        /// <summary>
        /// Connect to service
        /// </summary>
        /// <param name="csUrl"></param>
        /// <param name="csLogin"></param>
        /// <param name="csPwd"></param>
        /// <returns></returns>
        internal static RBStatus Connect(String csUrl, String csLogin, string csPwd)
        {
            // Reuses the existing session and ignores the url and credentials passed in.
            if (IsConnected)
            {
                return RBStatus.eOk;
            }

            try
            {
                // The client is assigned before login, so after a rejected login it stays in
                // m_cCurrentClient while IsConnected remains false.
                m_cCurrentClient    = RalroNoSoapConnection.ConnectService(csUrl, "bim_wsdlPort", false, String.Empty, String.Empty, String.Empty, true);


                
                List<datafield> cDF = new List<datafield>();
                cDF.Add(new datafield { name = "username", value = RealBimHelper.Base64Encode(csLogin) });
                cDF.Add(new datafield { name = "password", value = RealBimHelper.Base64Encode(csPwd) });

                // Any state other than "0" counts as a rejected login, and the service message is
                // kept for ErrorStatus.
                MAPLoginResponse cRes = m_cCurrentClient.MAPLogin(cDF.ToArray(), String.Empty);

                if (cRes.state != "0")
                {
                    m_csErrorStatus = cRes.ErrorMessage;
                    return RBStatus.eBadLogin;
                }
            }
            catch (Exception ex)
            {
                // A failure while connecting or logging in first tries to close the half-open
                // client. If that close also throws, the result is eError instead of
                // eFailConnection.
                try
                {
                    RalroNoSoapConnection.Disconnect(m_cCurrentClient);
                }
                catch
                {
                    return RBStatus.eError;
                }
                return RBStatus.eFailConnection;
            }

            // Reached only after a login that returned state "0".
            IsConnected = true;
            return RBStatus.eOk;
        }

        /// <summary>
        /// Get projects list
        /// </summary>
        /// <param name="cProjects"></param>
        /// <returns></returns>
        internal static RBStatus GetProjects(out item[] cProjects)
        {
            // cProjects stays null on every failure path.
            cProjects = null;

            if (!IsConnected)
                return RBStatus.eFailConnection;

            try
            {
                MAPProjectsListResponse cRes = m_cCurrentClient.MAPProjectsList(null, String.Empty);

                if (cRes.state != "0")
                {
                    m_csErrorStatus = cRes.ErrorMessage;
                    return RBStatus.eError;
                }

                cProjects = cRes.projects;
                return RBStatus.eOk;
            }
            catch (Exception ex)
            {
                return RBStatus.eError;
            }
        }

        /// <summary>
        /// Wizard settings
        /// </summary>
        /// <returns></returns>
        internal static RBStatus DoWizard()
        {
            // Runs login, settings save, project choice and date choice in that order. Any
            // exception from these steps or from their dialogs becomes eError.
            try
            {
                DialogResult cResult = DialogResult.OK;
                RBStatus     cStatus = RBStatus.eOk;

                // LOGIN
                if (!IsConnected)
                {
                    // Tries the credentials already in RBDocument first, so a stored login needs
                    // no dialog.
                    cStatus = RBConnect.Connect(GetUrlBase(), RBDocument.Login, RBDocument.Pwd);

                    if (cStatus != RBStatus.eOk)
                    {
                        RBWizardAForm cWiz = new RBWizardAForm();
                        cResult = cWiz.ShowDialog();

                        // Copied back whatever the dialog returned, so even after a cancel
                        // RBDocument holds what was typed.
                        RBDocument.Login = cWiz.Login;
                        RBDocument.Pwd = cWiz.Pwd;

                        if (cResult == DialogResult.OK)
                        {
                            // Recursing retries the connection with the new credentials. The login
                            // dialog keeps returning until a login succeeds or the user does not
                            // confirm it.
                            return DoWizard();
                        }
                        else
                        {
                            return RBStatus.eCancel;
                        }
                    }
                }

                // Credentials are persisted only once a connection exists; the returned status is
                // ignored, so a failed save does not stop the wizard.
                SaveSettings();

                item[] cProjectList;
                do
                {
                    // Cleared at the start of each pass, so a project or slot from an earlier pass
                    // or run is not kept.
                    RBDocument.SelectedProject = null;
                    RBDocument.SelectedSlot = null;

                    cProjectList = null;
                    cStatus = RBConnect.GetProjects(out cProjectList);
                    if (cStatus != RBStatus.eOk)
                    {
                        ErrorLogger.Log("Failed get projects", cStatus);
                        return cStatus;
                    }

                    // ## Wizard Prj
                    RBWizardBForm cBForm = new RBWizardBForm(cProjectList);
                    cResult = cBForm.ShowDialog();
                    if (cResult != DialogResult.OK)
                    {
                        return RBStatus.eCancel;
                    }

                    // ## Wizard Date
                    RBWizardCForm cCForm = new RBWizardCForm();
                    // DialogResult.No from the date dialog restarts the loop so a project can be
                    // chosen again. OK finishes; any other result cancels.
                    cResult = cCForm.ShowDialog();
                }
                while (cResult == DialogResult.No);

                if(cResult != DialogResult.OK)
                    return RBStatus.eCancel;

                return RBStatus.eOk;
            }
            catch
            {
                return RBStatus.eError;
            }
        }

        /// <summary>
        /// Add file to RealBIM
        /// </summary>
        /// <param name="csPath"></param>
        /// <param name="PrjId"></param>
        /// <param name="idTypeFile"></param>
        /// <returns></returns>
        internal static RBStatus AddFile(String csPath, Int32 PrjId, String idTypeFile, List<int> cPersonOids=null)
        {
            // The project id must be non-zero, a date slot must be chosen and the path must not be
            // blank; each check returns before the file is touched.
            if (PrjId == 0)
                return RBStatus.eBadParameter;

            if (!RBDocument.SelectedSlot.HasValue)
                return RBStatus.eBadParameter;

            if (String.IsNullOrWhiteSpace(csPath))
                return RBStatus.eBadParameter;

            DateTime cDate = RBDocument.SelectedSlot.Value;

            System.IO.FileInfo cInfoPath = new System.IO.FileInfo(csPath);

            try
            {
                // Start for uploader
                List<datafield> cFields = new List<datafield>();
                cFields.Add(new datafield { name = "ProjectId", value = RealBimHelper.Base64Encode(PrjId.ToString()) });

                cFields.Add(new datafield { name = "FileName", value = RealBimHelper.Base64Encode(System.IO.Path.GetFileName(cInfoPath.Name)) });

                // The whole file is read into memory and base64-encoded with a line break every 76
                // characters, so the request grows with the file size.
                String csBase64Bytes = System.Convert.ToBase64String(System.IO.File.ReadAllBytes(csPath), Base64FormattingOptions.InsertLineBreaks);
                cFields.Add(new datafield { name = "FileBytes", value = csBase64Bytes });

                // ToString with this culture uses its general pattern: the year-month-day short
                // date set here, followed by the culture's long time.
                System.Globalization.CultureInfo cultureInfo = new System.Globalization.CultureInfo("it-IT");
                cultureInfo.DateTimeFormat.ShortDatePattern = "yyyy-MM-dd";
                cFields.Add(new datafield { name = "Date", value = RealBimHelper.Base64Encode(cDate.ToString(cultureInfo)) });

                cFields.Add(new datafield { name = "Type", value = RealBimHelper.Base64Encode(idTypeFile) });


                // Cleared first, so a failed upload does not leave the previous reply in place.
                RBDocument.UploadedFile = null;
                MAPProjectResourceUploadResponse cRes = m_cCurrentClient.MAPProjectResourceUpload(cFields.ToArray(), String.Empty);

                if (cRes != null)
                {
                    // The last item field of the returned resource holds a base64 string, which is
                    // decoded to ASCII text. A null response leaves UploadedFile null and still
                    // returns eOk.
                    RBDocument.UploadedFile = cRes.resource.itemfields[cRes.resource.itemfields.Length - 1].value;

                    byte[] data = System.Convert.FromBase64String(RBDocument.UploadedFile);
                    RBDocument.UploadedFile = System.Text.ASCIIEncoding.ASCII.GetString(data);
                }
            }
            catch(Exception ex)
            {
                // Any failure, whether reading the file, sending the request or decoding the
                // reply, returns eError without keeping the message.
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }

        /// <summary>
        /// Add project to RealBIM
        /// </summary>
        /// <param name="csName"></param>
        /// <param name="PrjId"></param>
        /// <returns></returns>
        internal static RBStatus AddProject(String csName, out Int32 PrjId)
        {
            // PrjId stays 0 unless the service creates the project.
            PrjId = 0;

            if (String.IsNullOrEmpty(csName))
                return RBStatus.eBadParameter;

            try
            {
                List<datafield> cFields = new List<datafield>();
                cFields.Add(new datafield { name = "ProjectTitle", value = RealBimHelper.Base64Encode(csName) });
                // New projects are sent with the "free" date type; AddDate sends "fixed" when it
                // sets explicit dates.
                cFields.Add(new datafield { name = "DateType", value = RealBimHelper.Base64Encode("free") });

                MAPProjectNewResponse cRes = m_cCurrentClient.MAPProjectNew(cFields.ToArray(), String.Empty);

                if (cRes.state != "0")
                {
                    m_csErrorStatus = cRes.ErrorMessage;
                    return RBStatus.eError;
                }

                // The new project also becomes the selected one, so a following AddDate or AddFile
                // works on it.
                RBDocument.SelectedProject = RBProject.CastFrom(cRes.project);
                PrjId = RBDocument.SelectedProject.Oid;

            }
            catch (Exception ex)
            {
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }
        /// <summary>
        /// Add date to project
        /// </summary>
        /// <param name="PrjId"></param>
        /// <param name="csPrjName"></param>
        /// <param name="cListDate"></param>
        /// <param name="cListLabel"></param>
        /// <param name="csAddLabel"></param>
        /// <param name="cAddDate"></param>
        /// <returns></returns>
        internal static RBStatus AddDate(Int32 PrjId, String csPrjName, List<DateTime> cListDate, List<String> cListLabel, String csAddLabel, DateTime cAddDate)
        {
            if (PrjId == 0)
                return RBStatus.eBadParameter;

            if (String.IsNullOrEmpty(csPrjName))
                return RBStatus.eBadParameter;

            try
            {
                List<datafield> cFields = new List<datafield>();
                cFields.Add(new datafield { name = "ProjectId", value = RealBimHelper.Base64Encode(PrjId.ToString()) });
                cFields.Add(new datafield { name = "ProjectTitle", value = RealBimHelper.Base64Encode(csPrjName) });
                cFields.Add(new datafield { name = "DateType", value = RealBimHelper.Base64Encode("fixed") });

                // Date
                List<string> csDates = new List<string>();
                // The edit sends the whole date list, not only the new date. Existing dates [d1]
                // labelled ["A"] plus d2 labelled "B" give DateCustomJson ["d1","d2"] in
                // yyyy-MM-dd form and DateCustomLabelJson ["A","B"]. Dates and labels pair up by
                // position. A null cListDate or cListLabel throws and is returned as eError.
                foreach(DateTime cDt in cListDate)
                {
                    csDates.Add(cDt.ToString("yyyy-MM-dd"));
                }
                List<string> cLabels = new List<string>();
                cLabels.AddRange(cListLabel);

                csDates.Add(cAddDate.ToString("yyyy-MM-dd"));
                cLabels.Add(csAddLabel);

                // Each list is serialized to a JSON array, then base64-encoded.
                cFields.Add(new datafield { name = "DateCustomJson", value = RealBimHelper.Base64Encode(Newtonsoft.Json.JsonConvert.SerializeObject(csDates)) });
                cFields.Add(new datafield { name = "DateCustomLabelJson", value = RealBimHelper.Base64Encode(Newtonsoft.Json.JsonConvert.SerializeObject(cLabels)) });

                MAPProjectEditResponse cRes = m_cCurrentClient.MAPProjectEdit(cFields.ToArray(), String.Empty);

                if (cRes.state != "0")
                {
                    m_csErrorStatus = cRes.ErrorMessage;
                    return RBStatus.eError;
                }

                // The added date becomes the upload slot only after the service accepts the edit.
                RBDocument.SelectedSlot = cAddDate;
            }
            catch (Exception ex)
            {
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }

        /// <summary>
        /// Writes RBDocument's login and password to the user-scoped RealSettings. The password is
        /// stored as the output of AES.EncryptToString, or unchanged when that call throws.
        /// </summary>
        internal static RBStatus SaveSettings()
        {
            try
            {
                RealSettings.Default.Login = RBDocument.Login;
                try
                {
                    AES aes = new AES();
                    RealSettings.Default.Pwd = aes.EncryptToString(RBDocument.Pwd);
                }
                catch
                {
                    RealSettings.Default.Pwd = RBDocument.Pwd;
                }
                RealSettings.Default.Save();
            }
            catch (Exception ex)
            {
                m_csErrorStatus = ex.Message;
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }

        /// <summary>
        /// Mirrors SaveSettings. If decryption throws, the stored value is used as the password as
        /// it is, which also covers a value saved through the unencrypted branch.
        /// </summary>
        internal static RBStatus LoadSettings()
        {
            try
            {
                RBDocument.Login = RealSettings.Default.Login;

                try
                {
                    AES aes = new AES();
                    RBDocument.Pwd = aes.DecryptString(RealSettings.Default.Pwd);
                }
                catch
                {
                    RBDocument.Pwd = RealSettings.Default.Pwd;
                }
            }
            catch (Exception ex)
            {
                m_csErrorStatus = ex.Message;
                return RBStatus.eError;
            }

            return RBStatus.eOk;
        }
    }
}
