/*
 * Wraps product, product-person-row, download-link and category endpoints behind typed async calls
 * on the shared ApiClient's RestManager. Each call wraps its argument in an anonymous object whose
 * property name (oSearch, oProduct, nOids and so on) becomes the JSON key, and posts it. On
 * SUCCESS, the call lifts keyed entries of the raw Result map into typed fields of the result.
 * Non-success results come back as they arrived. Every exception is caught and returned as an
 * EXCEPTION result, so callers branch on Status rather than catching. The delete calls return the
 * posted result with no further processing. The category calls post to MPConfigWeb paths.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace RentaRo.Api.Apis.MPProductWeb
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
        /// Overload taking a single product id and reading the DownloadLinks entry; the criteria
        /// overload of the same name uses a different endpoint, key and result type.
        /// </summary>
        public async Task<ApiResults.DownloadLinksResult> GetProductDownloadLinks(int nProductOid)
        {
            try
            {
                // The anonymous object fixes the JSON key, so product 42 is sent as {"nOid":42}.
                ApiResults.DownloadLinksResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.DownloadLinksResult>("admin/MPProductWeb/Product/GetDownloadLinksByProductOid", JsonConvert.SerializeObject(new { nOid = nProductOid }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.DownloadLinks = new List<DownloadLinkRestModel>();

                // This loop has no ContainsKey guard, so a successful response lacking
                // DownloadLinks throws and is reported as EXCEPTION.
                foreach (var obj in cResult.Result["DownloadLinks"])
                {
                    cResult.DownloadLinks.Add(obj.ToObject<DownloadLinkRestModel>());
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.DownloadLinksResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Sends the criteria as oSearch to the product index; Products is required in the
        /// response, while Total is optional.
        /// </summary>
        public async Task<ApiResults.ProductsGetResult> Get(ProductRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.ProductsGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductsGetResult>("admin/MPProductWeb/Product/Index", JsonConvert.SerializeObject(new { oSearch = cCriteria }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Products = new List<ProductRestModel>();

                // Read without a key check, so a response without Products ends in the catch
                // rather than yielding an empty list.
                foreach (var obj in cResult.Result["Products"])
                {
                    cResult.Products.Add(obj.ToObject<ProductRestModel>());
                }

                // Total is assigned only when present; otherwise it is left as it was on the
                // returned result.
                if (cResult.Result.ContainsKey("Total"))
                {
                    // ToObject<int> converts the token; a value that can't become an int throws
                    // into the catch.
                    cResult.Total = cResult.Result["Total"].ToObject<int>();
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductsGetResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Posts the product as oProduct and returns the response's Product entry as a new model;
        /// the argument object itself is not updated.
        /// </summary>
        public async Task<ApiResults.ProductsSaveResult> Save(ProductRestModel cProduct)
        {
            try
            {
                ApiResults.ProductsSaveResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductsSaveResult>("admin/MPProductWeb/Product/SaveProduct", JsonConvert.SerializeObject(new { oProduct = cProduct }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                // A successful response must contain Product, or this read throws and the caller
                // gets EXCEPTION.
                cResult.Product = cResult.Result["Product"].ToObject<ProductRestModel>();

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductsSaveResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Sends the ids as nOids; an empty list is still posted.
        /// </summary>
        public async Task<ApiResults.ProductsDeleteResult> Delete(List<int> nProductOids)
        {
            try
            {
                // Returned directly: a server-side failure status passes through unchanged, and
                // only a thrown exception becomes EXCEPTION.
                return await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductsDeleteResult>("admin/MPProductWeb/Product/DeleteProductsByOids", JsonConvert.SerializeObject(new { nOids = nProductOids }), ResultType.JSON);
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductsDeleteResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Unlike Get, both ProductPersonRows and Total are optional here, so a successful response
        /// missing either still succeeds.
        /// </summary>
        public async Task<ApiResults.ProductPersonRowsGetResult> GetProductPersonRows(ProductPersonRowRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.ProductPersonRowsGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductPersonRowsGetResult>("admin/MPProductWeb/ProductPersonRow/Index", JsonConvert.SerializeObject(new { oSearch = cCriteria }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }
                // Created before the key check so that a successful result always carries a
                // non-null list, even when there are no rows.
                cResult.ProductPersonRows = new List<ProductPersonRowRestModel>();

                if (cResult.Result.ContainsKey("ProductPersonRows"))
                {
                    foreach (var obj in cResult.Result["ProductPersonRows"])
                    {
                        cResult.ProductPersonRows.Add(obj.ToObject<ProductPersonRowRestModel>());
                    }
                }

                if (cResult.Result.ContainsKey("Total"))
                {
                    cResult.Total = cResult.Result["Total"].ToObject<int>();
                }
                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductPersonRowsGetResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Posts the row as oProductPersonRow; the ProductPersonRow entry must be present in a
        /// successful response, or the read throws and EXCEPTION is returned.
        /// </summary>
        public async Task<ApiResults.ProductPersonRowSaveResult> SaveProductPersonRow(ProductPersonRowRestModel cRow)
        {
            try
            {
                ApiResults.ProductPersonRowSaveResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductPersonRowSaveResult>("admin/MPProductWeb/ProductPersonRow/Save", JsonConvert.SerializeObject(new { oProductPersonRow = cRow }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.ProductPersonRow = cResult.Result["ProductPersonRow"].ToObject<ProductPersonRowRestModel>();

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductPersonRowSaveResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Same pass-through pattern as Delete, with the row ids sent as nOids.
        /// </summary>
        public async Task<ApiResults.ProductPersonRowsDeleteResult> DeleteProductPersonRows(List<int> nOids)
        {
            try
            {
                return await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductPersonRowsDeleteResult>("admin/MPProductWeb/ProductPersonRow/Delete", JsonConvert.SerializeObject(new { nOids = nOids }), ResultType.JSON);
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductPersonRowsDeleteResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Criteria overload: posts oSearch to ProductDownloadLink/Index and fills
        /// ProductDownloadLinkRows from the ProductDownloadLinks key.
        /// </summary>
        public async Task<ApiResults.ProductDownloadLinksGetResult> GetProductDownloadLinks(ProductDownloadLinkRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.ProductDownloadLinksGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductDownloadLinksGetResult>("admin/MPProductWeb/ProductDownloadLink/Index", JsonConvert.SerializeObject(new { oSearch = cCriteria }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                // Created before the key check, so success always gives a non-null list, empty
                // when the key is absent.
                cResult.ProductDownloadLinkRows = new List<ProductDownloadLinkRestModel>();

                if (cResult.Result.ContainsKey("ProductDownloadLinks"))
                {
                    foreach (var obj in cResult.Result["ProductDownloadLinks"])
                    {
                        cResult.ProductDownloadLinkRows.Add(obj.ToObject<ProductDownloadLinkRestModel>());
                    }
                }

                if (cResult.Result.ContainsKey("Total"))
                {
                    cResult.Total = cResult.Result["Total"].ToObject<int>();
                }
                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductDownloadLinksGetResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Posts the link as oProductDownloadLink and returns the response's ProductDownloadLink
        /// entry as a new model.
        /// </summary>
        public async Task<ApiResults.ProductDownloadLinkSaveResult> SaveProductDownloadLink(ProductDownloadLinkRestModel cRow)
        {
            try
            {
                ApiResults.ProductDownloadLinkSaveResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductDownloadLinkSaveResult>("admin/MPProductWeb/ProductDownloadLink/Save", JsonConvert.SerializeObject(new { oProductDownloadLink = cRow }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.ProductDownloadLink = cResult.Result["ProductDownloadLink"].ToObject<ProductDownloadLinkRestModel>();

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductDownloadLinkSaveResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Pass-through delete for download links, with the ids sent as nOids.
        /// </summary>
        public async Task<ApiResults.ProductDownloadLinksDeleteResult> DeleteProductDownloadLinks(List<int> nOids)
        {
            try
            {
                return await m_cApiClient.RestManager.PostJSONAsync<ApiResults.ProductDownloadLinksDeleteResult>("admin/MPProductWeb/ProductDownloadLink/Delete", JsonConvert.SerializeObject(new { nOids = nOids }), ResultType.JSON);
            }
            catch (Exception cException)
            {
                return new ApiResults.ProductDownloadLinksDeleteResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Posts to the MPConfigWeb category list; as in Get, Categories is required and Total is
        /// optional.
        /// </summary>
        public async Task<ApiResults.CategoryGetResult> GetCategories(CategoryRestModelSearchCriteria cCriteria)
        {
            try
            {
                ApiResults.CategoryGetResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CategoryGetResult>("admin/MPConfigWeb/Category/Categories", JsonConvert.SerializeObject(new { oSearch = cCriteria }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Categories = new List<CategoryRestModel>();

                foreach (var obj in cResult.Result["Categories"])
                {
                    cResult.Categories.Add(obj.ToObject<CategoryRestModel>());
                }

                if (cResult.Result.ContainsKey("Total"))
                {
                    cResult.Total = cResult.Result["Total"].ToObject<int>();
                }

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CategoryGetResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Posts the model as oCategory and returns the response's Category entry as a new model.
        /// </summary>
        public async Task<ApiResults.CategorySaveResult> SaveCategory(CategoryRestModel cModel)
        {
            try
            {
                ApiResults.CategorySaveResult cResult = await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CategorySaveResult>("admin/MPConfigWeb/Category/SaveCategory", JsonConvert.SerializeObject(new { oCategory = cModel }), ResultType.JSON);

                if (cResult.Status != Utility.Status.eStatus.SUCCESS) { return cResult; }

                cResult.Category = cResult.Result["Category"].ToObject<CategoryRestModel>();

                return cResult;
            }
            catch (Exception cException)
            {
                return new ApiResults.CategorySaveResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }

        /// <summary>
        /// Sends the list as nOids, matching the other delete calls, and returns the server's
        /// result as is.
        /// </summary>
        public async Task<ApiResults.CategoryDeleteResult> DeleteCategory(List<int> cOids)
        {
            try
            {
                return await m_cApiClient.RestManager.PostJSONAsync<ApiResults.CategoryDeleteResult>("admin/MPConfigWeb/Category/DeleteCategories", JsonConvert.SerializeObject(new { nOids = cOids }), ResultType.JSON);
            }
            catch (Exception cException)
            {
                return new ApiResults.CategoryDeleteResult(Utility.Status.eStatus.EXCEPTION, cException);
            }
        }
    }
}
