/*
 * Event-argument classes for sent messages, user status changes and downloaded media messages;
 * each constructor copies its parameters into public fields that handlers read directly.
 */
namespace InstantCore.Managers
{
    public class MessageSentEventArgs : System.EventArgs
    {
        public Social.InstantMessage Message;
        public MessageSentEventArgs(Social.InstantMessage msg)
        {
            Message = msg;
        }
    }
    public class UserStatusChangedEventArgs : System.EventArgs
    {
        public InstantUser User;
        public UserStatus Status;
        public Social.InstantChat Chat;

        /// <summary>
        /// Callers may omit the chat, so Chat can be null and handlers must check it before use.
        /// </summary>
        public UserStatusChangedEventArgs(InstantUser user, UserStatus status, Social.InstantChat chat = null)
        {
            User = user;
            Status = status;
            Chat = chat;
        }
    }
    public class MediaMessageDownloadedEventArgs : System.EventArgs
    {
        public InstantStatus Status;
        public Social.InstantMessage Message;
        /// <summary>
        /// Pairs the message with a status value.
        /// </summary>
        public MediaMessageDownloadedEventArgs(InstantStatus status, Social.InstantMessage msg)
        {
            Status = status;
            Message = msg;
        }
    }
}
