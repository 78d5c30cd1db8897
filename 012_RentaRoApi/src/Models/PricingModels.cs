/*
 * Price lists, their chapter rows, and the criteria used to search them; every row names its price
 * list by PricingOid.
 */
namespace RentaRo.Api.Models
{
    // Price list models.
    public class PricingBaseRestModel
    {
        public int Oid { get; set; }
        public string Name { get; set; }
        public int Year { get; set; }
    }

    public class PricingBaseRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public string Name { get; set; }
    }

    public class PricingSearchRestModel
    {
        public int PricingOid { get; set; }
        public string Text { get; set; }
    }

    public class PricingChapterBaseRestModel
    {
        public int Oid { get; set; }
        public int IDPAR { get; set; }
        public int PricingOid { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string Unit { get; set; }
        /// <summary>
        /// Price is a decimal, so base-10 amounts stay exact instead of becoming binary fractions.
        /// </summary>
        public decimal Price { get; set; }
    }

    public class PricingRowRestModelSearchCriteria
    {
        public int? Oid { get; set; }
        public bool ParentIsNull { get; set; }
        public int? ParentOid { get; set; }
        /// <summary>
        /// PricingOid is not nullable, so a row search always carries a price list, which is 0 when
        /// left unset.
        /// </summary>
        public int PricingOid { get; set; }
    }
}
