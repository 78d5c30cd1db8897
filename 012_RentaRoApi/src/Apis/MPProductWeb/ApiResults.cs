/*
 * Result types returned by the product ApiRequests methods, nested inside ApiResults. Each extends
 * RestResult and offers a default constructor plus two that forward a status, with an optional
 * exception or an error text, to RestResult. Typed members are public fields, unlike the
 * properties in the pricing results. The request methods set these fields only on SUCCESS. The
 * delete results add nothing to RestResult.
 */
using RentaRo.Api.Managers;
using RentaRo.Api.Models;
using System;
using System.Collections.Generic;
using Utility;

namespace RentaRo.Api.Apis.MPProductWeb
{
    public class ApiResults
    {
        public ApiResults()
        {
        }

        /// <summary>
        /// From the id-based GetProductDownloadLinks; DownloadLinks is filled from the response's
        /// DownloadLinks entry.
        /// </summary>
        public class DownloadLinksResult : RestResult
        {
            public List<DownloadLinkRestModel> DownloadLinks;

            public DownloadLinksResult() : base() { }
            public DownloadLinksResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public DownloadLinksResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// From Get; Total is assigned only when the response has a Total entry, and it is
        /// independent of the length of Products.
        /// </summary>
        public class ProductsGetResult : RestResult
        {
            public List<ProductRestModel> Products;
            public int Total;

            public ProductsGetResult() : base() { }
            public ProductsGetResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductsGetResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Product is a new instance built from the response, not the object that was passed to
        /// Save.
        /// </summary>
        public class ProductsSaveResult : RestResult
        {
            public ProductRestModel Product;

            public ProductsSaveResult() : base() { }
            public ProductsSaveResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductsSaveResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Carries only RestResult's status and error; Delete returns it exactly as posted back.
        /// </summary>
        public class ProductsDeleteResult : RestResult
        {
            public ProductsDeleteResult() : base() { }
            public ProductsDeleteResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductsDeleteResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// On SUCCESS, ProductPersonRows is non-null even when the response has no rows; Total is
        /// set only if present.
        /// </summary>
        public class ProductPersonRowsGetResult : RestResult
        {
            public List<ProductPersonRowRestModel> ProductPersonRows;
            public int Total;

            public ProductPersonRowsGetResult() : base() { }
            public ProductPersonRowsGetResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductPersonRowsGetResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Set from the response's ProductPersonRow entry after SaveProductPersonRow succeeds.
        /// </summary>
        public class ProductPersonRowSaveResult : RestResult
        {
            public ProductPersonRowRestModel ProductPersonRow;
            public ProductPersonRowSaveResult() : base() { }
            public ProductPersonRowSaveResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductPersonRowSaveResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Status-only result for DeleteProductPersonRows, returned without processing.
        /// </summary>
        public class ProductPersonRowsDeleteResult : RestResult
        {
            public ProductPersonRowsDeleteResult() : base() { }
            public ProductPersonRowsDeleteResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductPersonRowsDeleteResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// The field ProductDownloadLinkRows is filled from the response key ProductDownloadLinks;
        /// it is non-null on SUCCESS even when that key is absent.
        /// </summary>
        public class ProductDownloadLinksGetResult : RestResult
        {
            public List<ProductDownloadLinkRestModel> ProductDownloadLinkRows;
            public int Total;

            public ProductDownloadLinksGetResult() : base() { }
            public ProductDownloadLinksGetResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductDownloadLinksGetResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Holds a new model built from the response's ProductDownloadLink entry after a successful
        /// save.
        /// </summary>
        public class ProductDownloadLinkSaveResult : RestResult
        {
            public ProductDownloadLinkRestModel ProductDownloadLink;
            public ProductDownloadLinkSaveResult() : base() { }
            public ProductDownloadLinkSaveResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductDownloadLinkSaveResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Status-only result for DeleteProductDownloadLinks, returned without processing.
        /// </summary>
        public class ProductDownloadLinksDeleteResult : RestResult
        {
            public ProductDownloadLinksDeleteResult() : base() { }
            public ProductDownloadLinksDeleteResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public ProductDownloadLinksDeleteResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// From GetCategories; Categories is required in the response, and Total is assigned only
        /// when present.
        /// </summary>
        public class CategoryGetResult : RestResult
        {
            public List<CategoryRestModel> Categories;
            public int Total;

            public CategoryGetResult() : base() { }
            public CategoryGetResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public CategoryGetResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// From SaveCategory; Category is a new instance read from the response's Category entry.
        /// </summary>
        public class CategorySaveResult : RestResult
        {
            public CategoryRestModel Category;
            public int Total;

            public CategorySaveResult() : base() { }
            public CategorySaveResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public CategorySaveResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }

        /// <summary>
        /// Status-only result for DeleteCategory, returned without processing.
        /// </summary>
        public class CategoryDeleteResult : RestResult
        {
            public CategoryDeleteResult() : base() { }
            public CategoryDeleteResult(Status.eStatus eStatus, Exception cException = null) : base(eStatus, cException) { }
            public CategoryDeleteResult(Status.eStatus eStatus, String csError) : base(eStatus, csError) { }
        }
    }
}
