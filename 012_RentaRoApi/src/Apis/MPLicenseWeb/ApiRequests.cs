/*
 * Exposes admin service operations for licenses, license activations, license attributes, hardware
 * keys and hardware key activations as async methods that post JSON through the shared ApiClient's
 * RestManager. Save, Get and GetCount are overloaded by argument type, and the model or criteria
 * type decides the endpoint and the ApiResults class returned. Each method wraps its input in an
 * anonymous object, serializes and posts it, and returns the result as received on a non-OK
 * status. On OK it copies one named key from Result into the typed field. Exceptions are returned
 * as STATUS_EXCEPTION results, never thrown.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Utility;

using RentaRo.Api.Managers;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPLicenseWeb
{
    /// <summary>
    /// The API requests.
    /// </summary>
    public class ApiRequests
    {
        /// <summary>
        /// Shared client supplying RestManager for every call; it is set once in the constructor
        /// and never null-checked, so a null client surfaces as STATUS_EXCEPTION on first use.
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
        /// Save license.
        /// </summary>
        /// <param name="cModel">Model that is used to generate http request data.</param>
        /// <param name="bForceUpdate">Optional forceUpdate parameter that is used to update calculated by default fields. If it is false (by default) the fields calculated by default are unchanged.</param>
        /// <returns>ApiResults.LicenseResult</returns>
        public async Task<ApiResults.LicenseResult> Save(LicenseRestModel cModel, bool bForceUpdate = false)
        {
            // The try covers serialization, the post and the payload conversion, so a network
            // error, a bad reply or a failed conversion all come back as a STATUS_EXCEPTION
            // result.
            try
            {
                // Wrapper property names become JSON keys, so with the flag omitted the body is
                // {"Model": {...}, "ForceUpdate": false}.
                var cPostData = new { Model = cModel, ForceUpdate = bForceUpdate };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseResult>("admin/MPLicenseWeb/License/Save", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                // Returning here skips the read below, so on a non-OK status License is not
                // assigned.
                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // No ContainsKey guard: an OK reply is expected to carry License, and one without
                // it ends in the catch as STATUS_EXCEPTION.
                cApiResult.License = cApiResult.Result["License"].ToObject<LicenseRestModel>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get licenses
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicensesResult</returns>
        public async Task<ApiResults.LicensesResult> Get(LicenseRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicensesResult>("admin/MPLicenseWeb/License/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // The list is created before the key check, so an OK result always has a non-null
                // list, empty when Licenses is absent; a non-OK result leaves it unassigned.
                cApiResult.Licenses = new List<LicenseRestModel>();

                if (cApiResult.Result.ContainsKey("Licenses"))
                {
                    // Elements are converted one by one; if a single element fails to map, the
                    // catch replaces the half-filled result with a STATUS_EXCEPTION one.
                    foreach (var item in cApiResult.Result["Licenses"])
                    {
                        cApiResult.Licenses.Add(item.ToObject<LicenseRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicensesResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get count of licenses.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CountResult</returns>
        public async Task<ApiResults.CountResult> GetCount(LicenseRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                // Takes the same LicenseRestModelSearchCriteria as Get, so one criteria object can
                // be passed to both, but only a number is read back.
                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CountResult>("admin/MPLicenseWeb/License/GetCount", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // A missing Total key is tolerated: the call still reports OK and Total is simply
                // not assigned here, so callers can't tell it apart from a count the REST layer
                // left alone.
                if (cApiResult.Result.ContainsKey("Total"))
                {
                    cApiResult.Total = cApiResult.Result["Total"].ToObject<int>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CountResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Generate license key.
        /// </summary>
        /// <param name="csNationCode">License info.</param>
        /// <param name="csCustomerCode">License info.</param>
        /// <param name="csCodProd">License info.</param>
        /// <param name="csOLEDataScad">License info.</param>
        /// <param name="csMacAddress">Machine's mac address.</param>
        /// <returns>ApiResults.GenerateLicenseKeyResult</returns>
        public async Task<ApiResults.GenerateLicenseKeyResult> GenerateLicenseKey(string csNationCode, string csCustomerCode, string csCodProd, string csOLEDataScad, string csMacAddress)
        {
            try
            {
                // The five strings go into the body unchanged, with no null or format checks here;
                // Newtonsoft writes a null argument as a JSON null.
                var cPostData = new
                {
                    NationCode = csNationCode,
                    CustomerCode = csCustomerCode,
                    CodProd = csCodProd,
                    OLEDataScad = csOLEDataScad,
                    MacAddress = csMacAddress,
                };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.GenerateLicenseKeyResult>("admin/MPLicenseWeb/License/GenerateLicenseKey", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // LicenseKey is read without a ContainsKey guard, so an OK reply lacking it ends
                // as STATUS_EXCEPTION rather than a null key.
                cApiResult.LicenseKey = cApiResult.Result["LicenseKey"].ToObject<string>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.GenerateLicenseKeyResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Save license activation.
        /// </summary>
        /// <param name="cModel">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseActivationResult</returns>
        public async Task<ApiResults.LicenseActivationResult> Save(LicenseActivationRestModel cModel)
        {
            try
            {
                // Only the model is wrapped; unlike the license overload there is no ForceUpdate
                // flag for activations.
                var cPostData = new { Model = cModel };

                // The overload is resolved at compile time from the model type, so passing a
                // LicenseRestModel would reach the license endpoint instead of this one.
                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseActivationResult>("admin/MPLicenseWeb/LicenseActivation/Save", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Same contract as the license Save: the key must be present in an OK reply,
                // otherwise the catch turns it into STATUS_EXCEPTION.
                cApiResult.LicenseActivation = cApiResult.Result["LicenseActivation"].ToObject<LicenseActivationRestModel>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseActivationResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get license activations
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseActivationsResult</returns>
        public async Task<ApiResults.LicenseActivationsResult> Get(LicenseActivationRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseActivationsResult>("admin/MPLicenseWeb/LicenseActivation/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Empty list rather than null when LicenseActivations is absent from an OK reply.
                cApiResult.LicenseActivations = new List<LicenseActivationRestModel>();

                if (cApiResult.Result.ContainsKey("LicenseActivations"))
                {
                    foreach (var item in cApiResult.Result["LicenseActivations"])
                    {
                        cApiResult.LicenseActivations.Add(item.ToObject<LicenseActivationRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseActivationsResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get count of license activations.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CountResult</returns>
        public async Task<ApiResults.CountResult> GetCount(LicenseActivationRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CountResult>("admin/MPLicenseWeb/LicenseActivation/GetCount", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Same tolerant handling as the license count: without a Total key, Total is not
                // assigned.
                if (cApiResult.Result.ContainsKey("Total"))
                {
                    cApiResult.Total = cApiResult.Result["Total"].ToObject<int>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CountResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Set license attribute value by its OID.
        /// </summary>
        /// <param name="nAttributeOid">License attribute unique identifier.</param>
        /// <param name="csValue">License attribute value.</param>
        /// <returns>ApiResults.LicenseAttributeResult</returns>
        public async Task<ApiResults.LicenseAttributeResult> SetLicenseAttributeValueByOid(int nAttributeOid, string csValue)
        {
            try
            {
                // Body keys are AttributeOid and Value; a null csValue is serialized as a JSON
                // null rather than left out.
                var cPostData = new { AttributeOid = nAttributeOid, Value = csValue };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseAttributeResult>("admin/MPLicenseWeb/LicenseAttribute/SetValueByOid", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // The reply key is Attribute while the result field is LicenseAttribute; there is
                // no guard, so a reply without Attribute ends as STATUS_EXCEPTION.
                cApiResult.LicenseAttribute = cApiResult.Result["Attribute"].ToObject<LicenseAttributeRestModel>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseAttributeResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Save hardware key.
        /// </summary>
        /// <param name="cModel">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseHardwareKeyResult</returns>
        public async Task<ApiResults.LicenseHardwareKeyResult> Save(LicenseHardwareKeyRestModel cModel)
        {
            try
            {
                // Picked by the LicenseHardwareKeyRestModel argument type; the body is just
                // {"Model": {...}}.
                var cPostData = new { Model = cModel };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseHardwareKeyResult>("admin/MPLicenseWeb/HardwareKey/Save", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Read without a guard, so HardwareKey must be in every OK reply or the call ends
                // as STATUS_EXCEPTION.
                cApiResult.HardwareKey = cApiResult.Result["HardwareKey"].ToObject<LicenseHardwareKeyRestModel>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseHardwareKeyResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get hardware keys.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseHardwareKeysResult</returns>
        public async Task<ApiResults.LicenseHardwareKeysResult> Get(LicenseHardwareKeyRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseHardwareKeysResult>("admin/MPLicenseWeb/HardwareKey/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Non-null after an OK reply, empty when HardwareKeys is missing; one element that
                // fails to convert sends the whole call to the catch.
                cApiResult.HardwareKeys = new List<LicenseHardwareKeyRestModel>();

                if (cApiResult.Result.ContainsKey("HardwareKeys"))
                {
                    foreach (var item in cApiResult.Result["HardwareKeys"])
                    {
                        cApiResult.HardwareKeys.Add(item.ToObject<LicenseHardwareKeyRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseHardwareKeysResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get count of hardware keys.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CountResult</returns>
        public async Task<ApiResults.CountResult> GetCount(LicenseHardwareKeyRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                // GetCount and GetMacCount take the same criteria and differ only in the endpoint,
                // so choosing the method chooses which count the server returns.
                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CountResult>("admin/MPLicenseWeb/HardwareKey/GetCount", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                if (cApiResult.Result.ContainsKey("Total"))
                {
                    cApiResult.Total = cApiResult.Result["Total"].ToObject<int>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CountResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get count of MAC address hardware keys.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CountResult</returns>
        public async Task<ApiResults.CountResult> GetMacCount(LicenseHardwareKeyRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CountResult>("admin/MPLicenseWeb/HardwareKey/GetMacCount", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // A missing Total still yields an OK status, with Total not assigned.
                if (cApiResult.Result.ContainsKey("Total"))
                {
                    cApiResult.Total = cApiResult.Result["Total"].ToObject<int>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CountResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Save hardware key activation.
        /// </summary>
        /// <param name="cModel">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseHardwareKeyActivationResult</returns>
        public async Task<ApiResults.LicenseHardwareKeyActivationResult> Save(LicenseHardwareKeyActivationRestModel cModel)
        {
            try
            {
                var cPostData = new { Model = cModel };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseHardwareKeyActivationResult>("admin/MPLicenseWeb/HardwareKeyActivation/Save", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // The reply key Activation matches the result field; without a guard a missing key
                // ends as STATUS_EXCEPTION.
                cApiResult.Activation = cApiResult.Result["Activation"].ToObject<LicenseHardwareKeyActivationRestModel>();

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseHardwareKeyActivationResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get hardware key activations.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.LicenseHardwareKeyActivationsResult</returns>
        public async Task<ApiResults.LicenseHardwareKeyActivationsResult> Get(LicenseHardwareKeyActivationRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LicenseHardwareKeyActivationsResult>("admin/MPLicenseWeb/HardwareKeyActivation/Index", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                // Empty list rather than null when Activations is absent from an OK reply.
                cApiResult.Activations = new List<LicenseHardwareKeyActivationRestModel>();

                if (cApiResult.Result.ContainsKey("Activations"))
                {
                    foreach (var item in cApiResult.Result["Activations"])
                    {
                        cApiResult.Activations.Add(item.ToObject<LicenseHardwareKeyActivationRestModel>());
                    }
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.LicenseHardwareKeyActivationsResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Get count of hardware key activations.
        /// </summary>
        /// <param name="cCriteria">Model that is used to generate http request data.</param>
        /// <returns>ApiResults.CountResult</returns>
        public async Task<ApiResults.CountResult> GetCount(LicenseHardwareKeyActivationRestModelSearchCriteria cCriteria)
        {
            try
            {
                var cPostData = new { Criteria = cCriteria };

                var cApiResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CountResult>("admin/MPLicenseWeb/HardwareKeyActivation/GetCount", Newtonsoft.Json.JsonConvert.SerializeObject(cPostData));

                if (cApiResult.Status != Utility.Status.eStatus.STATUS_OK)
                {
                    return cApiResult;
                }

                if (cApiResult.Result.ContainsKey("Total"))
                {
                    // As in the other count calls, Total is assigned only when the reply carries
                    // it.
                    cApiResult.Total = cApiResult.Result["Total"].ToObject<int>();
                }

                return cApiResult;
            }
            catch (Exception cException)
            {
                // The exception is stored in the returned result rather than rethrown, so callers
                // detect network or conversion failures only through Status.
                return new ApiResults.CountResult(Status.eStatus.STATUS_EXCEPTION, cException);
            }
        }
    }
}
