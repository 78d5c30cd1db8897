/*
 * Models a chat stored in the Chats table through SQLite-Net with SQLiteNetExtensions relations,
 * and also serialized with Json.NET. Chats are built by copying another chat, from a JSON value
 * via Create, from an InstantChatDescriptor, from a DradarixObj as a group, or from two users as
 * an individual chat. Each constructor path sets the provider through SetProvider, so Provider and
 * the providerId foreign key stay in step. Identity is the Identifier string throughout: equality
 * on both classes compares it alone. InstantChatDescriptor is the list-friendly summary, carrying
 * an unread counter that starts at zero and is raised by callers.
 */
using InstantCore.Managers;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace InstantCore.Social
{
    /// <summary>
    /// Persisted columns are Oid, identifier, type, name, tableName, relatedId, lastMessageTime and
    /// provider; Persistent and Thumbnail are marked Ignore and live only in memory.
    /// </summary>
    [Table("Chats")]
    public class InstantChat
    {
        public const string DRADARIX_CHAT_PREFIX = "DRADARIX";
        public const string TABLE_NAME = "Chats";
        public const string USER_CHAT_REQUEST = "USR_CHAT_REQUEST";
        public const string GROUP_CHAT_REQUEST = "GRP_CHAT_REQUEST";
        public InstantChat()
        {

        }
        /// <summary>
        /// Messages and Participiants get new lists, so adding or removing entries on the copy
        /// leaves the source lists alone, but the message and user objects inside are shared. The
        /// source's Messages and Participiants must be non-null, since List's copy constructor
        /// rejects null.
        /// </summary>
        public InstantChat(InstantChat chat)
        {
            this.Identifier = chat.Identifier;
            this.Messages = new List<InstantMessage>(chat.Messages);
            this.Name = chat.Name;
            this.Oid = chat.Oid;
            this.Participiants = new List<InstantUser>(chat.Participiants);
            this.Persistent = chat.Persistent;
            // Goes through SetProvider rather than assigning Provider so providerId is set too; a
            // null Provider throws there.
            this.SetProvider(chat.Provider);
            this.RelatedId = chat.RelatedId;
            this.TableName = chat.TableName;
            if(chat.Thumbnail != null)
            {
                this.Thumbnail = new InstantMedia(chat.Thumbnail);
            }
            this.Type = chat.Type;
        }

        /// <summary>
        /// Deserializes through the value's ToObject method; any exception or a null result yields
        /// FAILED with chat left null, so callers must check the status first. Messages is
        /// JsonIgnore'd, so a chat made here keeps its default empty message list.
        /// </summary>
        public static InstantStatus Create(dynamic dynamicChat, out InstantChat chat)
        {
            chat = null;
            try
            {
                chat = dynamicChat.ToObject<InstantChat>();
                if (chat == null) return InstantStatus.FAILED;
                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Only Identifier, Name and provider are taken; Participiants stays null, which
        /// GetInterlocutor treats as no interlocutor, and Messages keeps its empty default.
        /// </summary>
        public InstantChat(InstantChatDescriptor descriptor)
        {
            this.Identifier = descriptor.Identifier;
            this.Name = descriptor.Name;
            this.SetProvider(descriptor.Provider);
        }
        /// <summary>
        /// Group chats built from a DradarixObj start non-persistent with no participants or
        /// messages.
        /// </summary>
        public InstantChat(DradarixObj dradarix)
        {
            // The identifier is the DradarixObj's chat room topic, so two chats built for objects
            // with the same topic compare equal.
            this.Identifier = dradarix.GetChatRoomTopic();
            this.Name = dradarix.Name;
            this.Type = InstantChatType.Group;
            this.Persistent = false;
            this.Participiants = new List<InstantUser>();
            this.SetProvider(dradarix.Provider);
            this.Messages = new List<InstantMessage>();
        }

        /// <summary>
        /// Builds a one-to-one chat keyed by InstantUser.GetUsersChatTopic for the two users.
        /// </summary>
        public InstantChat(InstantUser currentUser, InstantUser otherUser)
        {
            this.Identifier = InstantUser.GetUsersChatTopic(currentUser, otherUser);
            this.Type = InstantChatType.Individual;
            this.Participiants = new List<InstantUser>
            {
                currentUser, otherUser
            };
            // Must run after Type and Participiants are set, because ResolveName finds the
            // interlocutor through them; the name becomes otherUser's nickname, or username when
            // the nickname is blank. If the two users are equal no interlocutor is found and Name
            // stays null, as it has not been set yet.
            this.Name = ResolveName(currentUser);
            this.SetProvider(currentUser.Provider);
            this.Messages = new List<InstantMessage>();
        }


        [PrimaryKey]
        [Column("Oid")]
        public int Oid { get; set; }

        [Column("identifier")]
        public string Identifier { get; set; }

        [Column("type")]
        public InstantChatType Type { get; set; }

        #region TRANSIENTS

        [Ignore]
        public bool Persistent { get; set; }

        #endregion

        [Column("name")]
        public string Name { get; set; }

        [Column("tableName")]
        public string TableName { get; set; }

        [Column("relatedId")]
        public int RelatedId { get; set; }

        [Column("lastMessageTime")]
        public DateTime? LastMessageTime { get; set; }


        /// <summary>
        /// Loaded through the OneToMany relation but excluded from JSON, so serialized chats carry
        /// no messages.
        /// </summary>
        [JsonIgnore]
        [OneToMany]
        public List<InstantMessage> Messages { get; set; } = new List<InstantMessage>();


        /// <summary>
        /// Linked to users through the UserChat join type, with cascading read and insert. JSON
        /// uses the key Participants while the property keeps the name Participiants.
        /// </summary>
        [ManyToMany(typeof(UserChat), CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        [JsonProperty("Participants")]
        public List<InstantUser> Participiants { get; set; }

        [Ignore]
        public InstantMedia Thumbnail { get; set; }

        /// <summary>
        /// Filled by cascading read and insert through providerId; keep both in step by using
        /// SetProvider.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.CascadeRead | CascadeOperation.CascadeInsert)]
        public InstantProvider Provider { get; set; }


        [Column("provider")]
        [ForeignKey(typeof(InstantProvider))]
        public string providerId { get; set; }


        /// <summary>
        /// Rejects a message whose Oid is already present and returns false. Otherwise appends at
        /// the end without sorting, and LastMessageTime takes this message's Entry whether or not
        /// it is the newest.
        /// </summary>
        public bool AddMessage(InstantMessage message)
        {
            if (Messages.Find(prop => prop.Oid == message.Oid) != null) return false;
            Messages.Add(message);
            LastMessageTime = message.Entry;
            return true;
        }
        /// <summary>
        /// Reorders by Entry ascending into a new list; OrderBy is stable, so messages with equal
        /// Entry keep their insertion order.
        /// </summary>
        private void sortMessagesIfNeeded()
        {
            Messages = Messages.OrderBy(prop => prop.Entry).ToList();
        }
        /// <summary>
        /// Uses InstantUser.Equals and requires Participiants to be non-null.
        /// </summary>
        public bool HasParticipant(InstantUser user)
        {
            return Participiants.Find(prop => prop.Equals(user)) != null;
        }
        /// <summary>
        /// For Individual chats the title comes from the other participant as seen by user:
        /// nickname when present, otherwise username. Group chats and chats without an interlocutor
        /// fall back to Name. Example: participants A and B, B with blank nickname and username
        /// "bob": ResolveName(A) returns "bob".
        /// </summary>
        public string ResolveName(InstantUser user)
        {
            if (Type == InstantChatType.Group)
            {
                return Name;
            }
            else if (Type == InstantChatType.Individual)
            {
                var interlocutor = GetInterlocutor(user);
                if (interlocutor == null) { return Name; };
                if (string.IsNullOrWhiteSpace(interlocutor.Nickname)) { return interlocutor.Username; }
                return interlocutor.Nickname;
            }
            return Name;
        }
        /// <summary>
        /// Provider must be non-null: its Identifier is copied into the providerId foreign key
        /// column.
        /// </summary>
        public void SetProvider(InstantProvider provider)
        {
            Provider = provider;
            providerId = provider.Identifier;
        }
        public InstantChatDescriptor GetDescriptor()
        {
            return new InstantChatDescriptor(this);
        }
        /// <summary>
        /// Removes every message equal to the given one, not just the first.
        /// </summary>
        public void RemoveMessage(InstantMessage message)
        {
            Messages.RemoveAll(prop => prop.Equals(message));
        }
        /// <summary>
        /// Equal when the Identifier strings match exactly (ordinal, case-sensitive); Oid and all
        /// other fields are ignored.
        /// </summary>
        public bool Equals(InstantChat chat)
        {
            if (chat == null) { return false; }
            return (chat.Identifier == this.Identifier);
        }
        public bool Equals(InstantChatDescriptor chat)
        {
            return chat.Identifier == this.Identifier;
        }
        /// <summary>
        /// Returns null for a missing or empty participant list and for non-Individual chats;
        /// otherwise the first participant not equal to user, which is null when every participant
        /// equals user.
        /// </summary>
        public InstantUser GetInterlocutor(InstantUser user)
        {
            if (Participiants == null) return null;
            if (!Participiants.Any()) return null;
            if (Type == InstantChatType.Individual)
            {
                return Participiants.Find(prop => prop.Equals(user) == false);
            }
            return null;
        }
        /// <summary>
        /// Marks every loaded message Seen in memory; nothing here persists the change.
        /// </summary>
        public void SetAllMessagesRead()
        {
            Messages.ForEach(prop => prop.State = InstantMessage.Status.Seen);
        }
        /// <summary>
        /// Replaces the first equal message in place, keeping its position; returns false when the
        /// list is empty or no match exists, and never adds.
        /// </summary>
        public bool UpdateMessage(InstantMessage message)
        {
            if (!Messages.Any()) { return false; }
            int index = Messages.FindIndex(prop => prop.Equals(message));
            if (index < 0) { return false; }
            Messages[index] = message;
            return true;
        }

        /// <summary>
        /// Raises MISSING_DRADARIX_DIRECTORY through InstantError.Throw both for a null or empty
        /// path and for a path that does not exist.
        /// </summary>
        private void validateBaseDir(string baseDir)
        {
            if (string.IsNullOrEmpty(baseDir))
            {
                InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
            }
            if (!Directory.Exists(baseDir))
            {
                InstantError.Throw("MISSING_DRADARIX_DIRECTORY");
            }

        }
    }
    /// <summary>
    /// Summary of a chat for listings; it holds the same Thumbnail and Provider references as the
    /// source chat rather than copies.
    /// </summary>
    public class InstantChatDescriptor
    {
        public InstantChatDescriptor()
        {
        }
        public InstantChatDescriptor(InstantChat chat)
        {
            Oid = chat.Oid;
            Identifier = chat.Identifier;
            Name = chat.Name;
            Type = chat.Type;
            Thumbnail = chat.Thumbnail;
            // The counter starts at zero here and changes only through IncreaseUnreadMessagesCount
            // or the setter.
            UnreadMessagesCount = 0;
            Provider = chat.Provider;
        }
        public int Oid { get; set; }

        public string Identifier { get; set; }

        public string Name { get; set; }

        public InstantChatType Type { get; set; }

        public int UnreadMessagesCount { get; set; }

        public InstantMedia Thumbnail { get; set; }

        public InstantProvider Provider { get; set; }

        /// <summary>
        /// Matches on Identifier only, like InstantChat.Equals.
        /// </summary>
        public bool Equals(InstantChat chat)
        {
            return Identifier == chat.Identifier;
        }
        public bool Equals(InstantChatDescriptor chat)
        {
            return chat.Identifier == this.Identifier;
        }
        /// <summary>
        /// Adds count, which defaults to 1; a negative count lowers the tally and nothing clamps
        /// it.
        /// </summary>
        public void IncreaseUnreadMessagesCount(int count = 1)
        {
            this.UnreadMessagesCount += count;
        }
    }
}
