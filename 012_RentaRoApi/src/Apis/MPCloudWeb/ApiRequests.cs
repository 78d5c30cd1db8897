/*
 * Wraps the admin cloud endpoints as async calls that all take the same path. An anonymous object
 * is serialized to JSON with Newtonsoft and posted through the shared ApiClient's RestManager. On
 * an OK status, a key from the untyped Result payload is copied into the typed field of the
 * matching ApiResults class. A non-OK status returns the result as received, and any exception
 * comes back as a STATUS_EXCEPTION result, so callers check Status instead of catching.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Utility;

using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPCloudWeb
{
    /// <summary>
    /// The API requests.
    /// </summary>
    public class ApiRequests
    {
        /// <summary>
        /// Client whose RestManager carries every request; it is not null-checked, so a null client
        /// only shows up as a STATUS_EXCEPTION result on the first call.
        /// </summary>
        private ApiClient m_cApiClient;

        /// <summary>
        /// Constructor.
        /// </summary>
        public ApiRequests(ApiClient cApiClient)
        {
            m_cApiClient = cApiClient;
        }

        /// <summary>
        /// Perform remote access.
        /// </summary>
        /// <param name="csUsername">User to use.</param>
        /// <param name="csPassword">Password to use.</param>
        /// <param name="csDeploymentUrl">Deployment url to use.</param>
        /// <param name="nCloudOid">Cloud OID (optional).</param>
        public async Task<ApiResults.RemoteAccessResult> RemoteAccess(string csUsername, string csPassword, string csDeploymentUrl, int nCloudOid = 0)
        {
            // Serialization, the post and the payload conversion all sit inside the try, so a
            // network error or a bad reply becomes a returned result rather than a thrown
            // exception.
            try
            {
                // Property names become the JSON keys, so renaming one changes the request body;
                // CloudOid is sent as 0 when the caller omits it.
                var cPostData = new
                {
                    Username = csUsername,
                    Password = csPassword,
                    DeploymentUrl = csDeploymentUrl,
                    CloudOid = nCloudOid
                };

                // The path literal equals APICalls.CLOUD_REMOTE_ACCESS but does not reference it,
                // so editing the constant does not change this request.
                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.RemoteAccessResult>("admin/MPCloudWeb/Cloud/RemoteAccess", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                // On a non-OK status CloudOid is not filled in here.
                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Unlike the list calls there is no ContainsKey check, so an OK reply is expected
                // to carry CloudOid; a missing or non-integer value ends in the catch as
                // STATUS_EXCEPTION.
                cApiResult.CloudOid = cApiResult.Result["CloudOid"].ToObject<int>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.RemoteAccessResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get clouds
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CloudsResult</returns>
        public async Task<ApiResults.CloudsResult> Get(CloudRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CloudsResult>("admin/MPCloudWeb/Cloud/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // The list is created before the key check, so an OK reply always yields a
                // non-null list, empty when the server sent no Clouds key.
                cApiResult.Clouds = new List<CloudRestModel>();

                if (cApiResult.Result.ContainsKey("Clouds"))
                {
                    // Elements are converted one at a time; if one can't map to CloudRestModel,
                    // the catch discards the half-filled result and returns a STATUS_EXCEPTION
                    // one.
                    foreach (var item in cApiResult.Result["Clouds"])
                    {
                        cApiResult.Clouds.Add(item.ToObject<CloudRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CloudsResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get deployments
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CloudDeploymentsResult</returns>
        public async Task<ApiResults.CloudDeploymentsResult> Get(CloudDeploymentRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CloudDeploymentsResult>("admin/MPCloudWeb/Deployment/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Same rule as the clouds query: an empty list rather than null when Deployments
                // is missing.
                cApiResult.Deployments = new List<CloudDeploymentRestModel>();

                if (cApiResult.Result.ContainsKey("Deployments"))
                {
                    foreach (var item in cApiResult.Result["Deployments"])
                    {
                        cApiResult.Deployments.Add(item.ToObject<CloudDeploymentRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CloudDeploymentsResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get deployment url by license OID.
        /// </summary>
        /// <param name="nLicenseOid">License identifier.</param>
        public async Task<ApiResults.CloudDeploymentResult> GetDeploymentUrlByLicenseOid(int nLicenseOid)
        {
            try
            {
                var cPostData = new { LicenseOid = nLicenseOid };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CloudDeploymentResult>("admin/MPCloudWeb/Deployment/GetUrl", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // A missing Deployment key is tolerated here: the call still reports OK but
                // Deployment is not assigned, so callers must check it before use.
                if (cApiResult.Result.ContainsKey("Deployment"))
                {
                    cApiResult.Deployment = cApiResult.Result["Deployment"].ToObject<CloudDeploymentRestModel>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CloudDeploymentResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }
    }
}
