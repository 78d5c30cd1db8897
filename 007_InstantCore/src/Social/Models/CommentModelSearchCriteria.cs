/*
 * Plain container of comment search filters, nested owner criteria and sort settings, with no
 * logic of its own.
 */
using InstantCore.Support;
using System;

namespace InstantCore.Social.Models
{
    /// <summary>
    /// Search Criteria to retrieve Comment(s)
    /// </summary>
    public class CommentModelSearchCriteria
    {
        /// <summary>
        /// Oid, RelatedId and ParentOid are nullable, so each can be left null.
        /// </summary>
        public Nullable<int> Oid { get; set; }
        public string Comment { get; set; }
        public string TableName { get; set; }
        public Nullable<int> RelatedId { get; set; }
        public Nullable<int> ParentOid { get; set; }
        public InstantCore.Models.UserModelSearchCriteria OwnerSearchCriteria { get; set; }
        /// <summary>
        /// Take and From are plain ints that default to 0 when unset.
        /// </summary>
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        /// <summary>
        /// SortOrder is not nullable, so it defaults to the enum's zero value.
        /// </summary>
        public EnumSupport.eColumnOrder SortOrder { get; set; }

        public CommentModelSearchCriteria() { }
    }
}
