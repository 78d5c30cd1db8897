/*
 * Holds the relative endpoint paths that the pricing ApiRequests class in this namespace passes to
 * its JSON POST calls.
 */
namespace RentaRo.Api.Apis.MPPricingWeb
{
    public class APICalls
    {
        public const string PRICING_GET = "admin/MPPricingWeb/Pricing/Get";
        public const string PRICING_SEARCH_VOICES = "admin/MPPricingWeb/Pricing/SearchVoices";
        public const string PRICING_GET_ROWS = "admin/MPPricingWeb/Pricing/GetRows";
        public const string PRICING_SEARC = "admin/MPPricingWeb/Pricing/Search";
    }
}
