/*
 * Sends pricing searches through the shared ApiClient's RestManager and turns the raw JSON Result
 * map into typed lists. Each method serializes its criteria with Json.NET and posts them. A
 * non-SUCCESS result is returned untouched; otherwise the method reads Total and then the Pricings
 * or Chapters array into a PricingBaseResult or PricingChapterResult. Any exception inside a
 * method, from the post or from reading the response, is caught and returned as a result with
 * EXCEPTION status instead of being thrown. GetRows also filters the chapters by parent and blanks
 * the raw entries it has consumed.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;


namespace RentaRo.Api.Apis.MPPricingWeb
{
    public class ApiRequests
    {
        /// <summary>
        /// Set once by the constructor and used by every call; a null client ends in each method's
        /// catch as an EXCEPTION result.
        /// </summary>
        private ApiClient m_cApiClient = null;

        public ApiRequests(ApiClient cApiClient)
        {
            m_cApiClient = cApiClient;
        }

        /// <summary>
        /// On SUCCESS, Total and Pricings are read independently: a response with Total 12 and
        /// three Pricings entries yields Total = 12 and a three-item list.
        /// </summary>
        public async Task<ApiResults.PricingBaseResult> Get(PricingBaseRestModelSearchCriteria cSearch)
        {
            try
            {
                ApiResults.PricingBaseResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PricingBaseResult>(APICalls.PRICING_GET, JsonConvert.SerializeObject(cSearch), ResultType.JSON);

                // A failed call is handed back as is, so Pricings is only set when Status is
                // SUCCESS.
                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Pricings = new List<PricingBaseRestModel>();
                // Convert.ToInt32 accepts a numeric token or numeric text such as "12"; a value
                // that can't convert throws into the catch.
                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);
                

                // Each entry is mapped with ToObject; one that can't map throws, so the caller
                // gets EXCEPTION rather than a partial list.
                foreach (var obj in cResult.Result["Pricings"])
                {
                    cResult.Pricings.Add(obj.ToObject<PricingBaseRestModel>());
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.PricingBaseResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Same flow as Get, but against PRICING_SEARCH_VOICES, reading the Chapters array into
        /// PricingChapterBaseRestModel items.
        /// </summary>
        public async Task<ApiResults.PricingChapterResult> SearchVoices(PricingSearchRestModel cSearch)
        {
            try
            {
                ApiResults.PricingChapterResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PricingChapterResult>(APICalls.PRICING_SEARCH_VOICES, JsonConvert.SerializeObject(cSearch), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Chapters = new List<PricingChapterBaseRestModel>();
                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);


                foreach (var obj in cResult.Result["Chapters"])
                {
                    cResult.Chapters.Add(obj.ToObject<PricingChapterBaseRestModel>());
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.PricingChapterResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Differs from SearchVoices only in its endpoint, PRICING_SEARC.
        /// </summary>
        public async Task<ApiResults.PricingChapterResult> Search(PricingSearchRestModel cSearch)
        {
            try
            {
                ApiResults.PricingChapterResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PricingChapterResult>(APICalls.PRICING_SEARC, JsonConvert.SerializeObject(cSearch), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Chapters = new List<PricingChapterBaseRestModel>();
                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);


                foreach (var obj in cResult.Result["Chapters"])
                {
                    cResult.Chapters.Add(obj.ToObject<PricingChapterBaseRestModel>());
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.PricingChapterResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Total is read before filtering, so it holds the server's unfiltered value while Chapters
        /// may be shorter.
        /// </summary>
        public async Task<ApiResults.PricingChapterResult> GetRows(PricingRowRestModelSearchCriteria cSearch)
        {
            try
            {
                ApiResults.PricingChapterResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.PricingChapterResult>(APICalls.PRICING_GET_ROWS, JsonConvert.SerializeObject(cSearch), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Chapters = new List<PricingChapterBaseRestModel>();
                cResult.Total = Convert.ToInt32(cResult.Result["Total"]);


                foreach (var obj in cResult.Result["Chapters"])
                {
                    PricingChapterBaseRestModel cChapter = obj.ToObject<PricingChapterBaseRestModel>();

                   
                    // A positive Oid keeps every returned chapter; a null, zero or negative Oid
                    // falls through to the parent checks.
                    if (cSearch.Oid != null && cSearch.Oid > 0)//return all
                    {
                        cResult.Chapters.Add(cChapter);
                    }
                    else if (!cSearch.ParentIsNull)//return children
                    {
                        // With ParentIsNull false, only chapters under ParentOid stay: ParentOid 7
                        // keeps IDPAR 7 and drops IDPAR 3.
                        if (cSearch.ParentOid == cChapter.IDPAR)
                        {
                            cResult.Chapters.Add(cChapter);
                        }
                    }
                    else if (cChapter.IDPAR==0)//return parent
                    {
                        // Reached when Oid isn't positive and ParentIsNull is true: only chapters
                        // with IDPAR 0 are kept.
                        cResult.Chapters.Add(cChapter);
                    }
                }

                // The raw entries are blanked so the returned result carries the filtered Chapters
                // list and not the unfiltered payload.
                cResult.Result["Chapters"] = string.Empty;
                cResult.Result["Total"] = string.Empty;

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.PricingChapterResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }
    }
}
