/*
 * Wraps the MPCDEWeb endpoints as async methods over the rest manager of the ApiClient given to
 * the constructor. Each method sends one APICalls path, either as a serialized anonymous object, a
 * bodiless GET or a multipart upload, and gets back a typed ApiResults object. When Status is e_OK
 * it copies named keys from the response's Result into that object's typed fields; otherwise it
 * returns the result untouched. Any exception in the call or the conversion becomes a result with
 * e_GENERIC_EXCEPTION, so callers check Status instead of catching. Item uploads come as an init
 * call followed by complete or rollback calls keyed by an nHandlerOid.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace RentaRo.Api.Apis.MPCDEWeb
{
    public class ApiRequests
    {
        /// <summary>
        /// Client whose RestManager performs every request in this class; it is set once in the
        /// constructor and not replaced here.
        /// </summary>
        private ApiClient m_cApiClient;
        public ApiRequests(ApiClient cApiClient)
        {
            m_cApiClient = cApiClient;
        }
        /// <summary>
        /// Posts cModel wrapped under a model property. On e_OK it turns each element of the
        /// Projects token into a CDEProjectRestModel.
        /// </summary>
        public async Task<ApiResults.CDEProjectsResult> GetProjects(CDEProjectRestModel cModel)
        {
            try
            {
                // Every call in this class asks for a JSON result and passes -1 unchanged as the
                // last argument to the rest manager.
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEProjectsResult>(APICalls.CDE_GET_PROJECTS, JsonConvert.SerializeObject(new
                {
                    model = cModel
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                // A non-OK status returns early and leaves CDEProjects null. The same early return
                // guards every method below, so typed fields are only filled after success.
                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // The list is created before the loop, so an empty Projects array yields an empty
                // list rather than null.
                apiResult.CDEProjects = new List<CDEProjectRestModel>();
                foreach (var cToken in apiResult.Result["Projects"])
                {
                    apiResult.CDEProjects.Add(cToken.ToObject<CDEProjectRestModel>());
                }

                return apiResult;
            }
            catch (System.Exception ex)
            {
                // Failures in the request or in reading and converting the response keys land here
                // as a result carrying e_GENERIC_EXCEPTION and the exception.
                return new ApiResults.CDEProjectsResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Reads license data with a GET that has no body, then converts the License key into
        /// CDELicense.
        /// </summary>
        public async Task<ApiResults.CDELicenseResult> LicenseInfo()
        {
            try
            {
                var apiResult =  await m_cApiClient.RestManager.GetAsync<ApiResults.CDELicenseResult>(APICalls.CDE_LICENSE_INFO, global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDELicense = apiResult.Result["License"].ToObject<CDELicenseRestModel>();
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDELicenseResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        //MicroService
        public async Task<ApiResults.CDEProjectResult> MicroServiceSaveProject(CDEProjectRestModel cModel, string serviceKey, bool eLog = true)
        {
            // Sends the model with serviceKey and eLog. The anonymous-object property names become
            // the JSON field names, so renaming them changes what the server receives.
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEProjectResult>(APICalls.CDE_MS_SAVE_PROJECT, JsonConvert.SerializeObject(new
                {
                    model = cModel,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // The Project key of the response is converted into the project model handed back
                // to the caller.
                apiResult.CDEProject = apiResult.Result["Project"].ToObject<CDEProjectRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEProjectResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Fetches one project by id, sent as the lowercase field oid next to serviceKey and eLog.
        /// </summary>
        public async Task<ApiResults.CDEProjectResult> MicroServiceGetProject(int nOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEProjectResult>(APICalls.CDE_MS_GET_PROJECT, JsonConvert.SerializeObject(new
                {
                    oid = nOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEProject = apiResult.Result["Project"].ToObject<CDEProjectRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEProjectResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Same shape as MicroServiceSaveProject but for folders, reading the Folder key on
        /// success.
        /// </summary>
        public async Task<ApiResults.CDEFolderResult> MicroServiceSaveFolder(CDEFolderRestModel cModel, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEFolderResult>(APICalls.CDE_MS_SAVE_FOLDER, JsonConvert.SerializeObject(new
                {
                    model = cModel,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEFolder = apiResult.Result["Folder"].ToObject<CDEFolderRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEFolderResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Fetches one folder by oid and converts the Folder key.
        /// </summary>
        public async Task<ApiResults.CDEFolderResult> MicroServiceGetFolder(int nOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEFolderResult>(APICalls.CDE_MS_GET_FOLDER, JsonConvert.SerializeObject(new
                {
                    oid = nOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEFolder = apiResult.Result["Folder"].ToObject<CDEFolderRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEFolderResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Fetches one item by oid. Only CDEItem is filled, so CDEHandler, CDEComponents and
        /// CDECredential stay null on this result.
        /// </summary>
        public async Task<ApiResults.CDEItemResult> MicroServiceGetItem(int nOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEItemResult>(APICalls.CDE_MS_GET_ITEM, JsonConvert.SerializeObject(new
                {
                    oid = nOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEItem = apiResult.Result["Item"].ToObject<CDEItemRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEItemResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Starts a shadow upload for cModel with the given size. nDurationSecond goes out as
        /// durationSecond, and its default of 1800 is 30 minutes when read as seconds.
        /// </summary>
        public async Task<ApiResults.CDEItemResult> MicroServiceInitUploadItemShadow(CDEItemRestModel cModel, long nSize, string serviceKey, int nDurationSecond = 1800, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEItemResult>(APICalls.CDE_MS_INIT_ITEM_UPLOAD_SHADOW, JsonConvert.SerializeObject(new
                {
                    item = cModel,
                    size = nSize,
                    serviceKey = serviceKey,
                    durationSecond = nDurationSecond,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // Three keys are read on success: Item, Handler and Credential. The Credential
                // token is converted to a string-to-string dictionary, so its values must convert
                // to strings or the catch below reports e_GENERIC_EXCEPTION.
                apiResult.CDEItem = apiResult.Result["Item"].ToObject<CDEItemRestModel>();
                apiResult.CDEHandler = apiResult.Result["Handler"].ToObject<CDEHandlerRestModel>();
                apiResult.CDECredential = apiResult.Result["Credential"].ToObject<Dictionary<string, string>>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEItemResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }


        /// <summary>
        /// Fetches a handler by oid. Unlike the other microservice calls here, eLog defaults to
        /// false.
        /// </summary>
        public async Task<ApiResults.CDEHandlerResult> MicroServiceGetHandler(int nOid, string serviceKey, bool eLog = false)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEHandlerResult>(APICalls.CDE_MS_GET_HANDLER, JsonConvert.SerializeObject(new
                {
                    oid = nOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEHandler = apiResult.Result["Handler"].ToObject<CDEHandlerRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEHandlerResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Completes a shadow upload identified by a handler oid, which is posted under the field
        /// name oid.
        /// </summary>
        public async Task<ApiResults.CDEItemResult> MicroServiceCompleteUploadItemShadow(int nHandlerOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEItemResult>(APICalls.CDE_MS_COMPLETE_ITEM_UPLOAD_SHADOW, JsonConvert.SerializeObject(new
                {
                    oid = nHandlerOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // Completion reads Item and builds a new list from the Components array. Handler
                // and Credential are not read and stay null.
                apiResult.CDEItem = apiResult.Result["Item"].ToObject<CDEItemRestModel>();
                apiResult.CDEComponents = new List<CDEComponentRestModel>();
                foreach (var cToken in apiResult.Result["Components"])
                {
                    apiResult.CDEComponents.Add(cToken.ToObject<CDEComponentRestModel>());
                }

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEItemResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Rolls back a shadow upload by handler oid and returns the raw Result value instead of a
        /// typed model.
        /// </summary>
        public async Task<ApiResults.CDERestResult> MicroServiceRollbackUploadItemShadow(int nHandlerOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDERestResult>(APICalls.CDE_MS_ROLLBACK_ITEM_UPLOAD_SHADOW, JsonConvert.SerializeObject(new
                {
                    oid = nHandlerOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // The Result token is stored as it is in the object-typed CDEResult, so callers
                // have to cast or inspect it themselves.
                apiResult.CDEResult = apiResult.Result["Result"];
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDERestResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Creates a public share for an item. The id goes out as itemOid here, while the removal
        /// call below sends oid.
        /// </summary>
        public async Task<ApiResults.CDEShareResult> MicroServiceSharePublicShadow(int nItemOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEShareResult>(APICalls.CDE_MS_SHARE_PUBLIC_SHADOW, JsonConvert.SerializeObject(new
                {
                    itemOid = nItemOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEShare = apiResult.Result["Share"].ToObject<CDEShareRestModel>();
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEShareResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Removes a share by oid and converts the Share key of the response into CDEShare.
        /// </summary>
        public async Task<ApiResults.CDEShareResult> MicroServiceSharePublicShadowRemove(int nOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEShareResult>(APICalls.CDE_MS_SHARE_PUBLIC_SHADOW_REMOVE, JsonConvert.SerializeObject(new
                {
                    oid = nOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEShare = apiResult.Result["Share"].ToObject<CDEShareRestModel>();
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEShareResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Same flow as LicenseInfo, a bodiless GET whose License key becomes CDELicense, but
        /// against the microservice license path.
        /// </summary>
        public async Task<ApiResults.CDELicenseResult> MicroServiceLicenseInfo()
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.GetAsync<ApiResults.CDELicenseResult>(APICalls.CDE_MS_LICENSE_INFO, global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDELicense = apiResult.Result["License"].ToObject<CDELicenseRestModel>();
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDELicenseResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }

        /// <summary>
        /// Starts a Json upload. Besides the item it sends one component, the size, the optional
        /// cXData and the duration. A null cXData is serialized as a JSON null under xData, since
        /// Newtonsoft includes null properties by default.
        /// </summary>
        public async Task<ApiResults.CDEItemResult> MicroServiceInitUploadItemJson(CDEItemRestModel cModel, CDEComponentRestModel cComponent, long nSize, string serviceKey, Dictionary<string, string> cXData = null, int nDurationSecond = 1800, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEItemResult>(APICalls.CDE_MS_INIT_ITEM_UPLOAD_JSON, JsonConvert.SerializeObject(new
                {
                    item = cModel,
                    component = cComponent,
                    size = nSize,
                    serviceKey = serviceKey,
                    xData = cXData,
                    durationSecond = nDurationSecond,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                // This is the one method that fills all four CDEItemResult fields: Item,
                // Components, Handler and Credential.
                apiResult.CDEItem = apiResult.Result["Item"].ToObject<CDEItemRestModel>();
                apiResult.CDEComponents = new List<CDEComponentRestModel>();
                foreach (var cToken in apiResult.Result["Components"])
                {
                    apiResult.CDEComponents.Add(cToken.ToObject<CDEComponentRestModel>());
                }
                apiResult.CDEHandler = apiResult.Result["Handler"].ToObject<CDEHandlerRestModel>();
                apiResult.CDECredential = apiResult.Result["Credential"].ToObject<Dictionary<string, string>>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEItemResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
                
        }
        /// <summary>
        /// Completes a Json upload by handler oid. Only the Item key is read, so CDEComponents
        /// stays null, unlike after the shadow completion.
        /// </summary>
        public async Task<ApiResults.CDEItemResult> MicroServiceCompleteUploadItemJson(int nHandlerOid, string serviceKey, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDEItemResult>(APICalls.CDE_MS_COMPLETE_ITEM_UPLOAD_JSON, JsonConvert.SerializeObject(new
                {
                    oid = nHandlerOid,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEItem = apiResult.Result["Item"].ToObject<CDEItemRestModel>();

                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDEItemResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }
        /// <summary>
        /// Rolls back a Json upload and also sends nSize. serviceKey defaults to null, which goes
        /// out as a JSON null.
        /// </summary>
        public async Task<ApiResults.CDERestResult> MicroServiceRollbackUploadItemJson(int nHandlerOid, long nSize, string serviceKey = null, bool eLog = true)
        {
            try
            {
                var apiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CDERestResult>(APICalls.CDE_MS_ROLLBACK_ITEM_UPLOAD_JSON, JsonConvert.SerializeObject(new
                {
                    oid = nHandlerOid,
                    size = nSize,
                    serviceKey = serviceKey,
                    eLog = eLog
                }), global::RentaRo.Api.Managers.ResultType.JSON, -1);

                if (apiResult.Status != Utility.Status.eStatus.e_OK)
                {
                    return apiResult;
                }

                apiResult.CDEResult = apiResult.Result["Result"];
                return apiResult;
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDERestResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }
        /// <summary>
        /// Sends FileContent as a multipart upload under the form field attachments, with Name used
        /// both as the file name and as a form value.
        /// </summary>
        public async Task<ApiResults.CDERestResult> MicroServiceSpeechToText(byte[] FileContent, string Name, string Lang, string serviceKey, bool eLog = true)
        {
            try
            {
                // Form values are strings, so eLog is sent through bool.ToString, which gives True
                // or False.
                var Params = new Dictionary<string, string>
                {
                    { "Name", Name },
                    { "Lang", Lang },
                    { "serviceKey", serviceKey },
                    { "eLog", eLog.ToString() }
                };

                // The upload's result is returned as produced, with no step that copies a Result
                // key into CDEResult.
                return await m_cApiClient.RestManager.UploadFileAsync<ApiResults.CDERestResult>(APICalls.CDE_MS_SPEECH_TO_TEXT, FileContent, Name, "attachments", Params, global::RentaRo.Api.Managers.ResultType.JSON, -1);
            }
            catch (System.Exception ex)
            {
                return new ApiResults.CDERestResult(Utility.Status.eStatus.e_GENERIC_EXCEPTION, ex);
            }
        }
    }
}
