/*
 * Relative paths of the MPLookup admin endpoints: URL allocation, unbinding and resolving, then
 * transaction reading, slot adding and saving.
 */
namespace RentaRo.Api.Apis.MPLookupWeb
{
    public class APICalls
    {
        public const string LOOKUP_ALLOCATE_URL = "admin/MPLookup/Generator/AllocateUrl";
        public const string LOOKUP_UNBIND_URL = "admin/MPLookup/Generator/UnbindUrl";
        public const string LOOKUP_RESOLVE_URL = "admin/MPLookup/Res/r";

        /// <summary>
        /// This path already carries a query string, so any further parameters must be joined with
        /// &amp; rather than ?.
        /// </summary>
        public const string LOOKUP_TRANSACTION_GET = "admin/MPLookup/Transaction/Get?eResponse=1";
        public const string LOOKUP_TRANSACTION_ADD_SLOTS = "admin/MPLookup/Transaction/AddSlots";
        public const string LOOKUP_TRANSACTION_SAVE = "admin/MPLookup/Transaction/Save";
    }
}
