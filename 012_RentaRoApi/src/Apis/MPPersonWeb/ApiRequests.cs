/*
 * Person-service requests over the shared ApiClient: two social logins and two admin person
 * queries. Each call posts JSON through RestManager and returns a non-SUCCESS result as received.
 * On success it maps Result entries into typed fields, and it turns any thrown exception into a
 * FAILURE result. The login methods also write the returned visitor into ApiClient.Visitor and set
 * HasAccess, so later calls through the same client see that state. A failed login leaves both
 * unchanged.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using System;
using System.Collections.Generic;
using System.Net.Http;

using System.Threading.Tasks;


using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using RestSharp;
using System.Security.Policy;

namespace RentaRo.Api.Apis.MPPersonWeb
{
    public class ApiRequests
    {
        private ApiClient m_cApiClient;

        public ApiRequests(ApiClient cApiClient)
        {
            m_cApiClient = cApiClient;
        }

        /// <summary>
        /// Posts {"UserId":...,"AccessToken":...} to a Site route with eResponse=1 in the query
        /// string.
        /// </summary>
        public async Task<ApiResults.VisitorResult> LoginWithFacebook(string csUserId, string csAccessToken)
        {
            try
            {
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.VisitorResult>("Site/MPPersonWeb/Person/FacebookLogin?eResponse=1", JsonConvert.SerializeObject(new { UserId = csUserId, AccessToken = csAccessToken }));

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                // A Visitor value of JSON null becomes a FAILURE with the message "Visitor empty";
                // a missing Visitor key instead throws and ends in the catch.
                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();
                if (cResult.Visitor == null)
                {
                    cResult.Status = Utility.Status.eStatus.FAILURE;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                // Client state is updated only after the visitor passes the null check, so
                // HasAccess is never set without a Visitor.
                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;
               
                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.VisitorResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Follows the same steps as the Facebook login; only the posted body {"GoogleIdToken":...}
        /// and the route differ.
        /// </summary>
        public async Task<ApiResults.VisitorResult> LoginWithGoogle(string csGoogleIdToken)
        {
            try
            {
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.VisitorResult>("Site/MPPersonWeb/Person/GoogleLogin?eResponse=1", JsonConvert.SerializeObject(new { GoogleIdToken = csGoogleIdToken }));

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();
                if (cResult.Visitor == null)
                {
                    cResult.Status = Utility.Status.eStatus.FAILURE;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.VisitorResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Unlike the other methods, this one checks each key before reading it, so a success
        /// without Total leaves Total at 0 and one without Persons yields an empty list rather than
        /// a failure.
        /// </summary>
        public async Task<ApiResults.PersonsResult> GetPersons(PersonRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.PersonsResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PersonsResult>(
                    "admin/MPPersonWeb/Home/Index", 
                     JsonConvert.SerializeObject(new { Criteria = cCriteria} ));

                    if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                    if (cResult.Result.ContainsKey("Total"))
                        cResult.Total = cResult.Result["Total"].ToObject<int>();

                    cResult.Persons = new List<PersonRestModel>();
                    if (cResult.Result.ContainsKey("Persons"))
                    {
                        foreach (JToken j in cResult.Result["Persons"])
                            cResult.Persons.Add(j.ToObject<PersonRestModel>());
                    }

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.PersonsResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Reads Person without a key check, so a response lacking it throws and is returned as a
        /// FAILURE.
        /// </summary>
        public async Task<ApiResults.PersonResult> GetPerson(PersonRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.PersonResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PersonResult>(
                    "admin/MPPersonWeb/Person/GetPersonByCriteria",
                     JsonConvert.SerializeObject(new { Criteria = cCriteria }));

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Person = cResult.Result["Person"].ToObject<PersonRestModel>();
                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.PersonResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
    }
}
