using System;
using System.Net.Http;
using RentaRo.Api.Managers;
using static Utility.Status;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace RentaRo.Api.Apis.MPProductWeb
{
    /// <summary>
    /// MPProductWeb api calls
    /// </summary>
    public class APICalls
    {
        /// <summary>
        /// Gets product download links by product oid
        /// </summary>
        public const string PRODUCT_GET_DOWNLOAD_LINKS = "admin/MPProductWeb/Product/GetDownloadLinksByProductOid";

        /// <summary>
        /// Gets products
        /// </summary>
        public const string PRODUCTS_GET  = "admin/MPProductWeb/Product/Index";

        /// <summary>
        /// Saves a product
        /// </summary>
        public const string PRODUCT_SAVE = "admin/MPProductWeb/Product/SaveProduct";

        /// <summary>
        /// Deletes a product
        /// </summary>
        public const string PRODUCTS_DELETE = "admin/MPProductWeb/Product/DeleteProductsByOids";


        /// <summary>
        /// Gets product person rows
        /// </summary>
        public const string PRODUCT_PERSON_ROWS_GET = "admin/MPProductWeb/ProductPersonRow/Index";

        /// <summary>
        /// Saves product person row
        /// </summary>
        public const string PRODUCT_PERSON_ROW_SAVE = "admin/MPProductWeb/ProductPersonRow/Save";

        /// <summary>
        /// Delete person rows
        /// </summary>
        public const string PRODUCT_PERSON_ROWS_DELETE = "admin/MPProductWeb/ProductPersonRow/Delete";

        
        /// <summary>
        /// Gets download links
        /// </summary>
        public const string PRODUCT_DOWNLOAD_LINKS_GET = "admin/MPProductWeb/ProductDownloadLink/Index";
        

        /// <summary>
        /// Saves download link
        /// </summary>
        public const string PRODUCT_DOWNLOAD_LINK_SAVE = "admin/MPProductWeb/ProductDownloadLink/Save";


        /// <summary>
        /// Delete download links
        /// </summary>
        public const string PRODUCT_DOWNLOAD_LINKS_DELETE = "admin/MPProductWeb/ProductDownloadLink/Delete";


        /// <summary>
        /// Gets categories
        /// </summary>
        public const string CATEGORY_GET = "admin/MPConfigWeb/Category/Categories";


        /// <summary>
        /// Saves category
        /// </summary>
        public const string CATEGORY_SAVE = "admin/MPConfigWeb/Category/SaveCategory";

        
        /// <summary>
        /// Deletes categories
        /// </summary>
        public const string CATEGORY_DELETE = "admin/MPConfigWeb/Category/DeleteCategories";
    }
}
