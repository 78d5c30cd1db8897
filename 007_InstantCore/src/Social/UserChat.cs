using SQLite;

using SQLiteNetExtensions.Attributes;

namespace InstantCore.Social
{
    /// <summary>
    /// Indirect information about chat data
    /// </summary>
    [Table("UserChat")]
    public class UserChat
    {
        /// <summary>
        /// access to instant id in the dictionary of clients
        /// </summary>
        [ForeignKey(typeof(InstantUser))]
        public int UserId { get; set; }

        /// <summary>
        /// access to chat settings
        /// </summary>
        [ForeignKey(typeof(InstantChat))]
        public int ChatId { get; set; }
    }
}
