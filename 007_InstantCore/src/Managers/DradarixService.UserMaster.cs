/*
 * Sends a menu and an optional section structure to a remote user master, and reads one back. The
 * save path turns the menu and each section into models, serializes them to JSON, encodes them as
 * Base64 and posts them through APICalls and _restManager. It then writes the returned menu id
 * back into the caller's object. The read path rebuilds a DradarixObj from the dynamic response
 * and fetches its QR code. Both public methods check access and connectivity first, and turn any
 * exception into a FAILED result instead of throwing. castToCompany maps a dynamic company payload
 * onto an InstantCompany.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using InstantCore.Models;
using Google.Apis.Json;
using Newtonsoft.Json;
using InstantCore.Support;

namespace InstantCore.Managers
{
    public partial class DradarixService
    {
		private InstantResult castToCompany(dynamic company)
		{
			InstantResult result = new InstantResult();
			InstantCompany companyObj = null;
			// ToObject fills only the properties that match InstantCompany, so ZipCode is copied
			// into Zip by hand below.
			companyObj = company.ToObject<InstantCompany>();
			if (companyObj == null)
			{
				result.Status = InstantStatus.INVALID_CAST;
				return result;
			}
			if(company.ZipCode != null){ companyObj.Zip = company.ZipCode; }
			if(company.Attachments != null){
				companyObj.Attachments = new List<InstantMedia>();
				foreach (var attachment in company.Attachments)
				{
					InstantMedia resAttachment = new InstantMedia();
					// The shared result is overwritten by each attachment's Create; a failed
					// attachment is skipped rather than failing the whole cast, and the reset below
					// sets the status back to SUCCESS afterwards.
					result = resAttachment.Create(attachment);
					if (result.Status == InstantStatus.SUCCESS) { companyObj.Attachments.Add(resAttachment); }
				}
			}
			result.Status = InstantStatus.SUCCESS;
			result.Result = companyObj;
			return result;
		}
        /// <summary>
        /// The caller's dradarix gets its Oid only after both the transport and the server report
        /// success, so on failure it keeps its old Oid.
        /// </summary>
        public InstantResult SaveDradarixIntoUserMaster(ref DradarixObj dradarix, List<InstantSection> structure, int userId, string sectionTAG, string sectionName)
		{
			InstantResult result = new InstantResult();
			try
			{
				checkAccess();
				checkProvenance(dradarix);
                if (!RESTManager.CheckForInternet()) { InstantError.Throw("NETWORK_ERROR"); }
				if (MenuModel.Create(dradarix, out MenuModel menuModel) != InstantStatus.SUCCESS) { InstantError.Throw("ERROR_CREATING_MENU_MODEL", result.Error); }
                RestResult postResult;
				string serializedMenu = JsonConvert.SerializeObject(menuModel);
				// Encoding.Unicode gives UTF-16LE bytes, so the receiver must decode with the same
				// encoding; for example "A" becomes bytes 41 00, which encodes as "QQA=".
				string serializedMenuB64 = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(serializedMenu));
				// When structure is null, both section strings stay empty and are still sent to
				// the server.
				string serializedSection = string.Empty;
				string serializedSectionB64 = string.Empty;
				if (structure != null)
				{
					List<SectionModel> sectionModel = new List<SectionModel>();
					foreach (var section in structure)
					{
						// A single section that fails to convert aborts the whole save, and
						// nothing is posted.
						if (SectionModel.CreateFromInstantSection(section, out SectionModel sMod) != InstantStatus.SUCCESS) { InstantError.Throw("ERROR_CREATING_SECTION_MODEL"); }
						sectionModel.Add(sMod);
					}
					serializedSection = JsonConvert.SerializeObject(sectionModel);
					serializedSectionB64 = System.Convert.ToBase64String(System.Text.Encoding.Unicode.GetBytes(serializedSection));
				}
				APICalls.AddDradarixToUserMaster(_accessToken, serializedMenuB64, serializedSectionB64, userId, sectionTAG, sectionName, out string url, out Dictionary<string, dynamic> body);
				// Post's own status covers the transport, while postResult.Status on the next line
				// covers a failure reported by the server.
				if (_restManager.Post(url, body, ResultType.JSON, out postResult) != InstantStatus.SUCCESS) { InstantError.Throw("SERVER_ERROR", postResult.Error); }
                if (postResult.Status != InstantStatus.SUCCESS) { InstantError.Throw("OPERATION_ERROR", postResult.Error); }
                dradarix.Oid = (int)postResult.Result.Dradarix.MenuOid;
                return result;
            }
			catch (Exception ex)
			{
				result.Error = ex;
				result.Status = InstantStatus.FAILED;
				return result;
			}
		}
        public InstantResult GetUserMaster(int userId, out DradarixObj dradarix, out string QRCodeBase64)
        {
            // The out values are set before the try, so a failed call hands back null and an empty
            // string.
            dradarix = null;
            QRCodeBase64 = string.Empty;
            InstantResult result = new InstantResult();
            try
            {
                checkAccess();
                if (!RESTManager.CheckForInternet()) { InstantError.Throw("NETWORK_ERROR"); }
                APICalls.GetUserMaster(_accessToken, userId, out string url, out Dictionary<string, dynamic> body);
                RestResult postResult;
                if (_restManager.Post(url, body, ResultType.JSON, out postResult) != InstantStatus.SUCCESS) { InstantError.Throw("SERVER_ERROR", postResult.Error); }
                if (postResult.Status != InstantStatus.SUCCESS) { InstantError.Throw("OPERATION_ERROR", postResult.Error); }
                dradarix = new DradarixObj();
                // A user without a master menu yields an empty DradarixObj and an empty QR
                // string rather than an error.
                if (postResult.Result.Dradarix != null)
                {
                    result = dradarix.Create(Provider, postResult.Result.Dradarix, true);
                    if (result.Status != InstantStatus.SUCCESS) { InstantError.Throw("ERROR_CREATING_DRADARIX_FROM_DYNAMIC", result.Error); }
                    // The QR code is requested only after Create succeeds, because it is looked up
                    // by the Oid that Create fills in.
                    result = GetDradarixQRCode(dradarix.Oid, out QRCodeBase64);
                    if (result.Status != InstantStatus.SUCCESS) { InstantError.Throw("ERROR_GETTING_QR_CODE", result.Error); }
                }
                // When a master exists, this is the QR call's result; otherwise it is the freshly
                // created one.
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
