/*
 * Wraps a SOAP service client so that each public operation runs the same sequence: build the WSDL
 * address, connect, log in, send one request package built by RealBimHelper, check the response,
 * and disconnect. ConnectRealBim stores the client in m_cCurrentClient, and LoginRealBim and the
 * operation itself then use it, so connecting must come before login and login before the request.
 * A response counts as successful only when its state is "0"; any other value throws with the
 * server's ErrorMessage. Identifiers and fields returned by the service are Base64 text, which is
 * decoded and converted to ints, dates or names. CloudAttachment carries the decoded fields of one
 * listed resource.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using SolnoNex.RalroNoService;
using SolnoNex.Helpers;

namespace SolnoNex.Soap
{
    public class RalroNoSoapSupport
    {
        /// <summary>
        /// Overwritten by every ConnectRealBim call and disconnected in each public operation's
        /// finally block, so operations running at once on one instance would share this field.
        /// </summary>
        private bim_wsdlPortTypeClient m_cCurrentClient;

        #region Connection Methods
        public string GetServicePath(string csServiceUrl)
        {
            string csServicePath = string.Empty;

            if (csServiceUrl == null)

                throw new Exception("Custom Error: No service defined!");

            Uri cUri = new Uri(csServiceUrl);

            return cUri.GetLeftPart(UriPartial.Authority) + "/realbim/services/?wsdl";
        }
        /// <summary>
        /// Builds the WSDL address and checks it through RealBimHelper.CheckConnection, which also
        /// returns a message used in the error text. The client is created only after that check
        /// passes, and every failure reaches the caller as an exception.
        /// </summary>
        private bool ConnectRealBim(string csServiceUrl)
        {
            try
            {
                string csServicePath = GetServicePath(csServiceUrl);

                if (string.IsNullOrWhiteSpace(csServicePath))

                    return false;

                string csResult = string.Empty;

                if (!RealBimHelper.CheckConnection(csServicePath, out csResult))

                    throw new Exception("Service " + csServicePath + " non disponibile per questa utenza. Messaggio: " + csResult);

                // The new client replaces any earlier one in the shared field, so the login and
                // the operation that follow use this connection.
                m_cCurrentClient = RalroNoSoapConnection.ConnectService(csServicePath, "bim_wsdlPort", false, string.Empty, string.Empty, string.Empty, true);

                return true;
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// Needs ConnectRealBim to have run first. MAPLogin opens the session and MAPIsLogged then
        /// confirms it; a state other than "0" from either call throws with that response's
        /// ErrorMessage.
        /// </summary>
        private void LoginRealBim(string csLogin, string csPwd)
        {
            List<datafield> cLoginPkg = RealBimHelper.CreatePackageLogin(csLogin, csPwd);

            RalroNoService.MAPLoginResponse cLoginResp = m_cCurrentClient.MAPLogin(cLoginPkg.ToArray(), string.Empty);

            if (cLoginResp.state != "0")

                throw new Exception(cLoginResp.ErrorMessage);

            RalroNoService.MAPIsLoggedResponse cLogOnResp = m_cCurrentClient.MAPIsLogged(null, string.Empty);

            if (cLogOnResp.state != "0")

                throw new Exception(cLogOnResp.ErrorMessage);
        }
        #endregion

        /// <summary>
        /// The credential named csPwdMd5 is passed unchanged to LoginRealBim as the password.
        /// </summary>
        public void CreateProject(string csServiceUrl, string csProjectName, string csLogin, string csPwdMd5)
        {
            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Connessione cloud non riuscita!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cCreateProjPkg = RealBimHelper.CreatePackageCreateProject(csProjectName);

                RalroNoService.MAPProjectNewResponse cCreateProjResp = m_cCurrentClient.MAPProjectNew(cCreateProjPkg.ToArray(), string.Empty);

                if (cCreateProjResp.state != "0")

                    throw new Exception(cCreateProjResp.ErrorMessage);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Runs after both success and failure, so the client is disconnected even when
                // connect, login or the request throws.
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }
        public void DeleteProject(string csServiceUrl, int nProjectId, string csLogin, string csPwdMd5)
        {
            // This check sits outside the try block, so an id of zero or less throws before any
            // connection is made and the finally block never runs.
            if (nProjectId <= 0)

                throw new Exception("Custom error: Invalid id");

            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Can't connect to realbim!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cDeleteProjPkg = RealBimHelper.CreatePackageDeleteProject(nProjectId);

                RalroNoService.MAPProjectDeleteResponse cDeleteProjResp = m_cCurrentClient.MAPProjectDelete(cDeleteProjPkg.ToArray(), string.Empty);

                if (cDeleteProjResp.state != "0")

                    throw new Exception(cDeleteProjResp.ErrorMessage);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }

        /// <summary>
        /// Returns the service's id for the new resource, which the caller can later pass to
        /// SetReceiversForUpload or DeleteFile.
        /// </summary>
        public int UploadFile(string csServiceUrl, int nProjectId, string csLogin, string csPwdMd5, string csFilenameNoExt, string csFileNameExt, byte[] cFileContent, DateTime cDate)
        {
            if (nProjectId <= 0)

                throw new Exception("Custom error: Invalid project id");

            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Connessione cloud non riuscita!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cUploadPkg = RealBimHelper.CreatePackageUploadFile(nProjectId, csFilenameNoExt, csFileNameExt, cFileContent, cDate);

                RalroNoService.MAPProjectResourceUploadResponse cUploadResp = m_cCurrentClient.MAPProjectResourceUpload(cUploadPkg.ToArray(), string.Empty);

                if (cUploadResp.state != "0")

                    throw new Exception(cUploadResp.ErrorMessage);

                // First throws InvalidOperationException if the response has no "Oid" field.
                // Convert.ToInt32 throws FormatException if the decoded text is not an integer.
                string csResourceIDb64 = cUploadResp.resource.itemfields.First(field => field.name == "Oid").value;
                return Convert.ToInt32(RealBimHelper.Base64Decode(csResourceIDb64)); // ritorna l'Oid realbim
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }

        // Sets the upload's receivers (MAPProjectResourceAclNew)
        public void SetReceiversForUpload(string csServiceUrl ,int nResourceId, string csLogin, string csPwdMd5, List<int> cReceveirOIds, bool bSentEmailNotification)
        {
            // As in the other operations, an invalid id is rejected before the try block, so
            // nothing is connected or disconnected.
            if (nResourceId <= 0)
                throw new Exception("Custom error: Invalid resource id");

            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Connessione cloud non riuscita!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cSetReceiversPkg = RealBimHelper.CreatePackageSetReceiversForUpload(nResourceId, cReceveirOIds, bSentEmailNotification);

                // Like the other operations, this method disconnects the client in its finally
                // block after the call.
                RalroNoService.MAPProjectResourceAclNewResponse cSetReceiversResp = m_cCurrentClient.MAPProjectResourceAclNew(cSetReceiversPkg.ToArray(), string.Empty);

                if (cSetReceiversResp.state != "0")

                    throw new Exception(cSetReceiversResp.ErrorMessage);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }

        /// <summary>
        /// The resource id goes straight into the package without a local range check, so only the
        /// service decides whether it is acceptable.
        /// </summary>
        public void DeleteFile(string csServiceUrl ,int nResourceId, string csLogin, string csPwdMd5)
        {
            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Can't connect to realbim!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cDeleteFilePkg = RealBimHelper.CreatePackageDeleteFile(nResourceId);

                RalroNoService.MAPProjectResourceDeleteResponse cDeleteResp = m_cCurrentClient.MAPProjectResourceDelete(cDeleteFilePkg.ToArray(), string.Empty);

                if (cDeleteResp.state != "0")

                    throw new Exception(cDeleteResp.ErrorMessage);
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }

        /// <summary>
        /// Lists a project's resources and maps each to a CloudAttachment built from its Oid,
        /// IssueDate and FileName fields, all Base64-decoded. An empty resources array returns an
        /// empty list.
        /// </summary>
        public List<CloudAttachment> GetAllegatiByProject(string csServiceUrl, int nProjectId, string csLogin, string csPwdMd5)
        {
            if (nProjectId <= 0)

                throw new Exception("Custom error: Invalid project id");

            try
            {
                if (!ConnectRealBim(csServiceUrl))

                    throw new Exception("Can't connect to realbim!");

                LoginRealBim(csLogin, csPwdMd5);

                List<datafield> cGetAllegatiPkg = RealBimHelper.CreatePackageGetAllegatiByProject(nProjectId);

                RalroNoService.MAPProjectResourcesListResponse cListResp = m_cCurrentClient.MAPProjectResourcesList(cGetAllegatiPkg.ToArray(), string.Empty);

                if (cListResp.state != "0")

                    throw new Exception(cListResp.ErrorMessage);

                item[] cAttachments = cListResp.resources;

                List<CloudAttachment> cCloudAttachments = new List<CloudAttachment>();

                // cAttachments and cListResp.resources are the same array, so the loop index is
                // valid for both.
                for (int i = 0; i < cAttachments.Count(); i++)
                {
                    // Each lookup uses First, so a resource missing any of the three fields throws
                    // and no list is returned.
                    int nOid = Convert.ToInt32(RealBimHelper.Base64Decode(cListResp.resources[i].itemfields.First(field => field.name == "Oid").value));
                    // Convert.ToDateTime parses the decoded text using the current thread's
                    // culture, so the date format the service sends must match that culture.
                    DateTime cData = Convert.ToDateTime(RealBimHelper.Base64Decode(cListResp.resources[i].itemfields.First(field => field.name == "IssueDate").value));
                    string csTitolo = RealBimHelper.Base64Decode(cListResp.resources[i].itemfields.First(field => field.name == "FileName").value);

                    cCloudAttachments.Add(new CloudAttachment(nOid, cData, csTitolo));
                }

                return cCloudAttachments;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                RalroNoSoapConnection.Disconnect(m_cCurrentClient);
            }
        }
    }

    /// <summary>
    /// Holds the decoded values of one listed resource; the constructor only copies its three
    /// arguments into settable properties.
    /// </summary>
    public class CloudAttachment
    {
        public CloudAttachment(int nId, DateTime cIssueDate, string csFileName)
        {
            Id = nId;
            IssueDate = cIssueDate;
            FileName = csFileName;
        }

        public int Id { get; set; }
        public DateTime IssueDate { get; set; }
        public string FileName { get; set; }
    }
}
