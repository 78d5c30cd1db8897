/*
 * Products, product-to-person links, download links and categories, each with search criteria
 * whose nullable ints and strings can be left unset. A product points at its category by
 * CategoryOid, and person rows and download links point at a product by ProductOid.
 */
namespace RentaRo.Api.Models
{
    // Product, download link and category models.
    public class ProductRestModel
    {
        public int Oid { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int CategoryOid { get; set; }
        /// <summary>
        /// Price is a decimal, so base-10 amounts stay exact.
        /// </summary>
        public decimal Price { get; set; }
    }

    public class ProductRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Code { get; set; }
        public string Name { get; set; }
        public int? CategoryOid { get; set; }
    }

    public class ProductPersonRowRestModel
    {
        public int Oid { get; set; }
        public int ProductOid { get; set; }
        public int PersonOid { get; set; }
    }

    /// <summary>
    /// Both sides are nullable, so either one can be left out of a search.
    /// </summary>
    public class ProductPersonRowRestModelSearchCriteria
    {
        public int? ProductOid { get; set; }
        public int? PersonOid { get; set; }
    }

    /// <summary>
    /// A bare name and URL pair with no Oid or product link, unlike ProductDownloadLinkRestModel
    /// below.
    /// </summary>
    public class DownloadLinkRestModel
    {
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class ProductDownloadLinkRestModel
    {
        public int Oid { get; set; }
        public int ProductOid { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public class ProductDownloadLinkRestModelSearchCriteria
    {
        public int? ProductOid { get; set; }
    }

    public class CategoryRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
    }

    public class CategoryRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Name { get; set; }
    }
}
