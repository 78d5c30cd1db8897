/*
 * Wraps the lookup endpoints in typed async calls. Each method serializes its input with
 * Newtonsoft, posts it through the shared ApiClient's RestManager, and, only on SUCCESS, copies
 * named entries out of the raw Result into typed properties of the result object. A non-SUCCESS
 * result from the server is returned as received, with its typed fields left unset. Any exception
 * thrown during the post or the parsing is caught and returned as a FAILURE result carrying that
 * exception, so callers check Status instead of catching.
 */
using RentaRo.Api.Managers;
using System;
using System.Collections.Generic;
using System.Net.Http;

using System.Threading.Tasks;


using Newtonsoft.Json;

using Newtonsoft.Json.Linq;

using RestSharp;
using System.Security.Policy;
using RentaRo.Api.Models;

namespace RentaRo.Api.Apis.MPLookupWeb
{
    /// <summary>
    /// Keeps no state of its own beyond the client reference, so one instance can serve any number
    /// of calls.
    /// </summary>
    public class ApiRequests
    {
        private ApiClient m_cApiClient;

        public ApiRequests(ApiClient cApiClient)
        {
            m_cApiClient = cApiClient;
        }

        /// <summary>
        /// Posts the dispatch model to the one literal route in this class, not an APICalls
        /// constant, and on success exposes the server's ResolveUrl string.
        /// </summary>
        public async Task<ApiResults.LookupResolveResult> ResolveUrl(ApiResults.DispatchModel cModel)
        {
            try
            {
                ApiResults.LookupResolveResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LookupResolveResult>(
                    "admin/MPLookup/Res/r",
                     JsonConvert.SerializeObject(cModel));

                // On a server-side failure ResolveUrl stays null, so callers must check Status
                // before reading it.
                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.ResolveUrl = (string)cResult.Result["ResolveUrl"];

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.LookupResolveResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Reads both Total and the Allocations array, e.g. a Result of
        /// {"Total":2,"Allocations":[{...},{...}]} yields Total 2 and two Lookup entries.
        /// </summary>
        public async Task<ApiResults.LookupBaseResult> AllocateUrl(ApiResults.LookupAssociateUrlRestModel cModel)
        {
            try
            {
                ApiResults.LookupBaseResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LookupBaseResult>(
                    APICalls.LOOKUP_ALLOCATE_URL,
                     JsonConvert.SerializeObject(cModel));

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                // The list is created before filling, so a successful call with an empty
                // Allocations array still gives a non-null, empty Lookup.
                cResult.Lookup = new List<ApiResults.LookupBaseRestModel>();
                
                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);
                foreach (JToken j in cResult.Result["Allocations"])
                    cResult.Lookup.Add(j.ToObject<ApiResults.LookupBaseRestModel>());

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.LookupBaseResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Takes the same payload as AllocateUrl but reads only Total; Lookup is returned as an
        /// empty list on success.
        /// </summary>
        public async Task<ApiResults.LookupBaseResult> UnbindUrl(ApiResults.LookupAssociateUrlRestModel cModel)
        {
            try
            {
                ApiResults.LookupBaseResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.LookupBaseResult>(
                    APICalls.LOOKUP_UNBIND_URL,
                     JsonConvert.SerializeObject(cModel));

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Lookup = new List<ApiResults.LookupBaseRestModel>();

                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.LookupBaseResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Wraps the criteria as {"Criteria": ...}. Only the Transactions array is read, so the
        /// result's Total stays 0 here.
        /// </summary>
        public async Task<ApiResults.TransactionsGetResult> GetTransactions(TransactionLKModelSearchCriteria cSearch)
        {
            try
            {
                string cJson = JsonConvert.SerializeObject(new { Criteria = cSearch });


                ApiResults.TransactionsGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.TransactionsGetResult>(APICalls.LOOKUP_TRANSACTION_GET, cJson);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Transactions = new List<TransactionLKRestModel>();
                foreach (JToken j in cResult.Result["Transactions"])
                    cResult.Transactions.Add(j.ToObject<TransactionLKRestModel>());

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.TransactionsGetResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Wraps the model as {"Transaction": ...} and returns the server's copy of the saved
        /// transaction, not the object passed in.
        /// </summary>
        public async Task<ApiResults.TransactionGetResult> SaveTransactions(TransactionLKRestModel cModel)
        {
            try
            {
                string cJson = JsonConvert.SerializeObject(new { Transaction = cModel });

                ApiResults.TransactionGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.TransactionGetResult>(APICalls.LOOKUP_TRANSACTION_SAVE, cJson);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Transaction = cResult.Result["Transaction"].ToObject<TransactionLKRestModel>();

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.TransactionGetResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
        /// <summary>
        /// Sends {"TransactionOid":5,"Many":3} for arguments 5 and 3; nMany is not checked here, so
        /// any range rules are left to the server. Total stays 0.
        /// </summary>
        public async Task<ApiResults.SlotGetResult> AddSlots(int nTransactionOid, int nMany)
        {
            try
            {
                string cJson = JsonConvert.SerializeObject(new { TransactionOid = nTransactionOid, Many = nMany });

                ApiResults.SlotGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.SlotGetResult>(APICalls.LOOKUP_TRANSACTION_ADD_SLOTS, cJson);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) return cResult;

                cResult.Slots = new List<SlotLKRestModel>();
                foreach (JToken j in cResult.Result["Slots"])
                    cResult.Slots.Add(j.ToObject<SlotLKRestModel>());

                return cResult;
            }
            catch (Exception err)
            {
                return new ApiResults.SlotGetResult(Utility.Status.eStatus.FAILURE, err);
            }
        }
    }
}
