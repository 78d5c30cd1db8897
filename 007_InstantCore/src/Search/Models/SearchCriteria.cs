using System;
using InstantCore.Models;
using InstantCore.Support;

namespace InstantCore.Search.Models
{
    public class ListingModelSearchCriteria
    {
        public Nullable<int> Oid { get; set; }
        public Nullable<int> CompanyOid { get; set; }
        public string EAN { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        public EnumSupport.eColumnOrder SortOrder { get; set; }
    }

    public class FavoriteListingModelSearchCriteria
    {
        public Nullable<int> Oid { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        public EnumSupport.eColumnOrder SortOrder { get; set; }
    }

    public class CompanyModelSearchCriteria
    {
        public Nullable<int> Oid { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        public EnumSupport.eColumnOrder SortOrder { get; set; }
    }

    public class CategoryModelSearchCriteria
    {
        public Nullable<int> Oid { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        public EnumSupport.eColumnOrder SortOrder { get; set; }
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
