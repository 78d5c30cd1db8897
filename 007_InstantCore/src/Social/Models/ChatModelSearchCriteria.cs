/*
 * Plain container of chat search filters, nested owner criteria and sort settings; nothing here is
 * validated.
 */
using InstantCore.Models;
using InstantCore.Support;

namespace InstantCore.Social.Models
{
    /// <summary>
    /// Chat Search Criteria
    /// </summary>
    public class ChatModelSearchCriteria
    {
        /// <summary>
        /// Oid and UserOid are non-nullable ints, so when unset they read 0 rather than null,
        /// unlike the nullable Oid in the other criteria classes.
        /// </summary>
        public int Oid { get; set; }
        public string Identifier { get; set; }
        public string Name { get; set; }
        public UserModelSearchCriteria OwnerSearchCriteria { get; set; }
        public int UserOid { get; set; }
        public int Take { get; set; }
        public int From { get; set; }
        public string SortColumn { get; set; }
        public EnumSupport.eColumnOrder SortOrder { get; set; }

        public ChatModelSearchCriteria() { }
    }
}
