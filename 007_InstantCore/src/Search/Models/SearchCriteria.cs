using System;

namespace InstantCore.Search.Models
{
    /// <summary>
    /// Paging of a search: Take rows from row From (-1 for both asks for all).
    /// </summary>
    public class PagedSearchCriteria
    {
        public int Take { get; set; }
        public int From { get; set; }
    }

    public class ListingModelSearchCriteria : PagedSearchCriteria
    {
        public Nullable<int> CompanyOid { get; set; }
        public string EAN { get; set; }
    }

    public class FavoriteListingModelSearchCriteria : PagedSearchCriteria
    {
    }

    public class CompanyModelSearchCriteria : PagedSearchCriteria
    {
    }

    public class CategoryModelSearchCriteria : PagedSearchCriteria
    {
    }

    /// <summary>
    /// Wraps the items posted to a Save call.
    /// </summary>
    public class ListSubmitModel<T>
    {
        public System.Collections.Generic.List<T> Items { get; set; }

        public ListSubmitModel(T item)
        {
            Items = new System.Collections.Generic.List<T> { item };
        }
    }
}
