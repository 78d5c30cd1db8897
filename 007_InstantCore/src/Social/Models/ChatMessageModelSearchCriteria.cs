/*
 * Plain container of chat-message search filters and ordering settings; it runs no logic, and the
 * empty constructor leaves every property at its default.
 */
using InstantCore.Models;
using InstantCore.Support;
using System;

namespace InstantCore.Social.Models
{
    /// <summary>
    /// Chat Message Search Criteria
    /// </summary>
    public class ChatMessageModelSearchCriteria
    {
        public Nullable<int> Oid { get; set; }
        public string Identifier { get; set; }
        /// <summary>
        /// State is not nullable, so even an unset criteria object carries the enum's zero value,
        /// unlike Type, which can be left null.
        /// </summary>
        public InstantMessage.Status State { get; set; }
        public Nullable<InstantMessage.Typology> Type { get; set; }
        /// <summary>
        /// The sender, receiver and chat criteria are nested objects that stay null unless
        /// assigned.
        /// </summary>
        public UserModelSearchCriteria UserSenderSearchCriteria { get; set; }
        public UserModelSearchCriteria UserReceiverSearchCriteria { get; set; }
        public ChatModelSearchCriteria ChatSearchCriteria { get; set; }
        public string OrderBy { get; set; }
        public EnumSupport.eColumnOrder OrderWay { get; set; }

        public ChatMessageModelSearchCriteria() { }
    }
}
