/*
 * Wraps the API's login and session endpoints for a shared ApiClient. Each method sends one GET or
 * POST through the client's RestManager and passes any non-success status straight back. On
 * success it converts the "Visitor" entry of the parsed Result into a typed field and turns a
 * missing visitor into an Error. Login-style calls then store the visitor on the ApiClient and set
 * HasAccess, and Logout clears the RestManager's cookies. Exceptions raised inside the try blocks
 * come back as Error results. ApiResults holds the nested result types that add these typed fields
 * to RestResult.
 */
using RentaRo.Api.Apis.RentaRo;
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using Utility;

namespace RentaRo.Api.Apis.RentaRo
{
    public class ApiRequests
    {
        /// <summary>
        /// Shared client whose Visitor and HasAccess are written by the login methods, so other
        /// users of the same client see the new session state.
        /// </summary>
        private ApiClient m_cApiClient;

        public ApiRequests(ApiClient cApiClient)
        {
            this.m_cApiClient = cApiClient;
        }

        /// <summary>
        /// Uses the JWT token stored in the client settings, so an empty setting yields a Fail
        /// result without any request.
        /// </summary>
        public async Task<ApiResults.VisitorResult> Login()
        {
            return await Login(m_cApiClient.Settings.JwtToken);
        }

        public async Task<ApiResults.VisitorResult> Login(string csAccessToken)
        {
            try
            {
                // A null or blank token returns Fail rather than Error, before any network call.
                if (String.IsNullOrWhiteSpace(csAccessToken))
                    return new ApiResults.VisitorResult(Status.eStatus.Fail);

                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.GetAsync<ApiResults.VisitorResult>(APICalls.Login(csAccessToken), ResultType.JSON);
                // Non-success results are returned as the RestManager built them, with Visitor
                // left unset.
                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                // A null visitor here leads to the Error branch below, and an exception from the
                // lookup or conversion goes to the catch.
                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();

                if (cResult.Visitor == null)
                {
                    // A successful response without a visitor is downgraded to Error so callers do
                    // not treat it as a login.
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                // The client is updated only after every check passes, so a failed attempt leaves
                // the previous Visitor and HasAccess in place.
                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception ex)
            {
                // The exception is carried inside the result instead of being thrown to the
                // caller.
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }

        public async Task<ApiResults.VisitorResult> Login(string csUsername, string csPassword)
        {
            try
            {
                var cLoginModel = new LoginRestModel()
                {
                    Username = csUsername,
                    Password = csPassword,
                };


                // Credentials go in a JSON body wrapped under a Login key, for example
                // {"Login":{"Username":"a","Password":"b"}}.
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.VisitorResult>("admin/Login/Login", JsonConvert.SerializeObject(new { Login = cLoginModel }), ResultType.JSON);
                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();

                if (cResult.Visitor == null)
                {
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }

        public async Task<ApiResults.VisitorResult> LoginBySerial(string csSerial)
        {
            try
            {
                // APICalls supplies both the URL and the form values through out parameters, and
                // they are posted as a dictionary rather than as a JSON body.
                APICalls.LoginBySerial(csSerial, out string url, out Dictionary<string, object> dictValues);

                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.PostAsync<ApiResults.VisitorResult>(url, dictValues, ResultType.JSON);

                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                // The key is checked before conversion, so a missing Visitor becomes Error without
                // raising an exception.
                if (cResult.Result["Visitor"] != null)
                    cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();
                else
                {
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }

        public async Task<ApiResults.VisitorDetailResult> GetCurrentVisitorDetail()
        {
            try
            {
                APICalls.GetCurrentVisitor(true, out var url, out var values);

                ApiResults.VisitorDetailResult cResult = await m_cApiClient.RestManager.PostAsync<ApiResults.VisitorDetailResult>(url, values, ResultType.JSON);
                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                // Visitor is required here, while Person and User below are optional.
                if (cResult.Result["Visitor"] != null)
                    cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();
                else
                {
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                // If Person or User is missing, that field stays null and the result remains
                // successful.
                if (cResult.Result["Person"] != null)
                    cResult.Person = cResult.Result["Person"].ToObject<PersonRestModel>();

                if (cResult.Result["User"] != null)
                    cResult.User = cResult.Result["User"].ToObject<UserRestModel>();

                // Unlike the login calls, this does not change the client's Visitor or HasAccess.
                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorDetailResult(Status.eStatus.Error, ex);
            }
        }

        public async Task<ApiResults.VisitorResult> AccessWithFirebase(PersonRestModel cPersonModel, string csFirebaseIdToken)
        {
            try
            {
                // The person model and the Firebase token are sent together in one JSON object,
                // and the eResponse query is part of the fixed path.
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.VisitorResult>("admin/Login/FirebaseLogin?eResponse=1", JsonConvert.SerializeObject(new { Person = cPersonModel, FirebaseIdToken = csFirebaseIdToken }), ResultType.JSON);
                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();

                if (cResult.Visitor == null)
                {
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }

        public async Task<ApiResults.VisitorResult> GetCurrentVisitor()
        {
            try
            {
                // Sends no credentials of its own, so it relies on session state the RestManager
                // already holds.
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.GetAsync<ApiResults.VisitorResult>("admin/Account/GetCurrentVisitor", ResultType.JSON);
                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                cResult.Visitor = cResult.Result["Visitor"].ToObject<MPVisitorRestModel>();

                if (cResult.Visitor == null)
                {
                    cResult.Status = Status.eStatus.Error;
                    cResult.Error = new Exception("Visitor empty");
                    return cResult;
                }

                m_cApiClient.Visitor = cResult.Visitor;
                m_cApiClient.HasAccess = true;

                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }

        /// <summary>
        /// The declared return type is the base RestResult, although the result built is a
        /// VisitorResult.
        /// </summary>
        public async Task<RestResult> Logout()
        {
            try
            {
                ApiResults.VisitorResult cResult = await m_cApiClient.RestManager.GetAsync<ApiResults.VisitorResult>("admin/Login/Logout?eResponse=1", ResultType.JSON);

                if (cResult.Status != Status.eStatus.Success)
                    return cResult;

                // Cookies are cleared only after a successful response, and the client's Visitor
                // and HasAccess are not reset here.
                m_cApiClient.RestManager.ClearCookies();

                return cResult;
            }
            catch (Exception ex)
            {
                return new ApiResults.VisitorResult(Status.eStatus.Error, ex);
            }
        }
    }

    public class ApiResults
    {
        public ApiResults()
        {

        }

        /// <summary>
        /// Adds a typed Visitor to RestResult, filled by the request methods after they read the
        /// parsed Result.
        /// </summary>
        public class VisitorResult : RestResult
        {
            public MPVisitorRestModel Visitor;

            public VisitorResult()
            {

            }

            /// <summary>
            /// Used for early failures such as a blank token or a caught exception, where no
            /// response exists.
            /// </summary>
            public VisitorResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {

            }

            public VisitorResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {

            }
        }

        /// <summary>
        /// Adds Person and User, which only GetCurrentVisitorDetail fills and which may remain
        /// null.
        /// </summary>
        public class VisitorDetailResult : VisitorResult
        {
            public PersonRestModel Person;
            public UserRestModel User;

            public VisitorDetailResult()
            {

            }

            public VisitorDetailResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException)
            {

            }

            public VisitorDetailResult(Status.eStatus eStatus, string csError) : base(eStatus, csError)
            {

            }
        }
    }
}
