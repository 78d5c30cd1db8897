/*
 * Models a chat message that is stored in the Messages SQLite table, carried as JSON over MQTT and
 * turned into display text. CreateNewToSend and the factories built on it give a message a fresh
 * non-positive Oid and the Unsent state, then call ResolveType, which reads the recipient type,
 * receiver and direction from the chat. Incoming JSON goes through Deserialize or
 * FromMQTTApplicationMessage into Create, which maps the JSON onto the class, keeps the first
 * attachment and parses a command sent as a string. A command lives only as JSON text in cmd, and
 * the Command property converts it on every access. Each relation pairs an object property with a
 * foreign-key id; SetChat, SetSender and SetReceiver update both, while object initializers set
 * only the object.
 */
using InstantCore.Features;
using InstantCore.Interfaces;
using InstantCore.Managers;
using InstantCore.Models;
using InstantCore.Support;
using MQTTnet;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SQLite;
using SQLiteNetExtensions.Attributes;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Net.Http;


namespace InstantCore.Social
{
    /// <summary>
    /// Represents an instant message with a client.
    /// </summary>
    [Table("Messages")]
    public class InstantMessage
    {
        /// <summary>
        /// An enumerable defining an InstantMessage's typology.
        /// </summary>
        public enum Typology
        {
            /// <summary>
            /// Enum default, so a message built without an explicit Type starts as Incoming until
            /// ResolveType or a factory changes it.
            /// </summary>
            Incoming,
            Outgoing,
            Command
        }

        public enum Status
        {
            /// <summary>
            /// Enum default, so a new message is Unsent unless State is set.
            /// </summary>
            Unsent,
            Sent,
            Received,
            Seen,
            Completed,
        }

        /// <summary>
        /// ResolveType fills this by casting the chat's Type value, so member order has to match
        /// the numbering of that value.
        /// </summary>
        public enum RecipientTypology
        {
            Individual,
            Group,
        }

        /// <summary>
        /// Same name as the Table attribute on the class.
        /// </summary>
        public const string TABLE_NAME = "Messages";

        [JsonIgnore]
        public bool IsLoading;

        public InstantMessage() { }

        /// <summary>
        /// An InstantMessage constructor from another.
        /// Copies data from original param.
        /// </summary>
        public InstantMessage(InstantMessage message)
        {
            // Media, Chat, Sender and Receiver are copied through their own copy constructors,
            // while scalar fields and ids are assigned directly.
            Oid = message.Oid;
            Type = message.Type;
            if (message.Media != null)
                Media = new InstantMedia(message.Media);

            if (message.Chat != null)
                Chat = new InstantChat(message.Chat);

            Message = message.Message;
            Topic = message.Topic;
            State = message.State;

            // UserSenderOid is taken from the sender object, so when the source has no Sender the
            // copy's id stays 0 even if the source's id was set; the receiver branch below works
            // the same way.
            if (message.Sender != null)
            {
                Sender = new InstantUser(message.Sender);
                UserSenderOid = message.Sender.Oid;
            }
            if (message.Receiver != null)
            {
                Receiver = new InstantUser(message.Receiver);
                UserReceiverOid = message.Receiver.Oid;
            }
            // IsLoading is not copied, so the copy starts with its default value.
            MediaOid = message.MediaOid;
            ChatOid = message.ChatOid;
            RecipientType = message.RecipientType;
            cmd = message.cmd;
            Entry = message.Entry;
        }

        /// <summary>
        /// The InstantMessage constructor.
        /// Set the Message as filtered, the Sender and, when given, the OID and the chat.
        /// Receiver needs to be set after.
        /// </summary>
        public InstantMessage(InstantUser sender, string message, InstantChat chat = null, int? oid = null)
        {
            // Without an oid the Oid stays 0; State and Type keep their defaults (Unsent,
            // Incoming).
            if (oid != null)
                Oid = (int)oid;

            Message = FilterMessage(message);
            Entry = DateTime.Now;


            // SetSender reads sender.Oid, so a null sender throws here.
            SetSender(sender);

            // ChatOid is updated only together with Chat; with no chat both stay unset (null and
            // 0).
            if (chat != null)
            {
                Chat = chat;
                ChatOid = chat.Oid;
            }

        }

        /// <summary>
        /// Media is attached after CreateNewToSend, so the message already has its Oid, Unsent
        /// state and resolved type.
        /// </summary>
        public static InstantMessage CreateMediaMessage(InstantUser sender, InstantChat chat, InstantMedia media, string message = null)
        {
            var newMessage = CreateNewToSend(sender, message, chat);

            newMessage.AttachMedia(media);

            return newMessage;
        }

        /// <summary>
        /// chat and sender must be non-null, since chat.Oid and sender.Oid are read. Type still
        /// holds its default Incoming when ResolveType runs, so it is not treated as a command and
        /// ends as Outgoing because the sender is the user passed in; for an Individual chat the
        /// receiver is also resolved.
        /// </summary>
        public static InstantMessage CreateNewToSend(InstantUser sender, string message, InstantChat chat)
        {
            var newMessage = new InstantMessage
            {
                Oid = GetMessageUUID(),
                Message = FilterMessage(message),
                Entry = DateTime.Now,
                Chat = chat,
                State = Status.Unsent,
                ChatOid = chat.Oid
            };

            newMessage.SetSender(sender);

            newMessage.ResolveType(sender, chat);

            return newMessage;
        }

        /// <summary>
        /// The unique message OID
        /// </summary>
        /// 
        [PrimaryKey, Column("Oid")]
        public int Oid { get; set; }

        #region Attributes

        /// <summary>
        /// One-to-one with cascade; MediaOid below is nullable so that a message without media can
        /// still be stored.
        /// </summary>
        [OneToOne(CascadeOperations = CascadeOperation.All)]
        public InstantMedia Media { get; set; }

        [Column("media")]
        [ForeignKey(typeof(InstantMedia))]
        public int? MediaOid { get; set; }

        [Column("message")]
        public string Message { get; set; }

        [Column("topic")]
        public string Topic { get; set; }

        [ManyToOne]
        public InstantChat Chat { get; set; }

        [Column("chat")]
        [ForeignKey(typeof(InstantChat))]
        public int ChatOid { get; set; }

        /// <summary>
        /// Two InstantUser relations exist, so each ManyToOne names its own foreign-key property
        /// (UserSenderOid, UserReceiverOid) to keep them apart.
        /// </summary>
        [ManyToOne("UserSenderOid", CascadeOperations = CascadeOperation.All)]
        public InstantUser Sender { get; set; }

        [Column("sender")]
        [ForeignKey(typeof(InstantUser))]
        public int UserSenderOid { get; set; }

        [ManyToOne("UserReceiverOid", CascadeOperations = CascadeOperation.All)]
        public InstantUser Receiver { get; set; }
        [Column("receiver")]
        [ForeignKey(typeof(InstantUser))]
        public int UserReceiverOid { get; set; }

        [Column("type")]
        public Typology Type { get; set; }

        [Column("state")]
        public Status State { get; set; }

        [Column("recipientType")]
        public RecipientTypology RecipientType { get; set; }

        [Column("entry")]
        public DateTime Entry { get; set; }

        /// <summary>
        /// Not a column; the getter deserializes cmd each time, so every read returns a new
        /// InstantCommand. Assigning null stores the text "null", which the getter reads back as
        /// null.
        /// </summary>
        [Ignore]
        public InstantCommand Command
        {
            get => !string.IsNullOrEmpty(cmd) ? JsonConvert.DeserializeObject<InstantCommand>(cmd) : null;

            set => cmd = JsonConvert.SerializeObject(value);
        }

        #region static Strings
        /// <summary>
        /// Command names matched by GetMessageFormatted and written by the Create...CommandMessage
        /// factories.
        /// </summary>
        public const string WELCOME_MSG = "WELCOME";
        public const string FLASH_COMMAND = "FLASH";
        public const string BLEEP_COMMAND = "BLEEP";
        public const string IS_TYPING = "IS_TYPING";
        public const string STATUS = "STATUS";
        public const string ONLINE = "ONLINE";
        public const string OFFLINE = "OFFLINE";
        public const string JOINED = "JOINED";
        #endregion

        [Column("cmd")]
        public string cmd { get; set; }


        /// <summary>
        /// Expects the dynamic object that JsonConvert.DeserializeObject produces from a message
        /// JSON. Any exception thrown while mapping returns null instead of propagating.
        /// </summary>
        public static InstantMessage Create(dynamic dynamicChatMessage)
        {
            InstantMessage instantMessage = null;

            string cmd = null;

            try
            {
                // A Command sent as a JSON string cannot be mapped onto the InstantCommand
                // property by ToObject, so it is saved and removed first, then parsed as its own
                // JSON once the object exists.
                if (ObjSupp.HasProperty(dynamicChatMessage, "Command")
                && (dynamicChatMessage.Command != null) && dynamicChatMessage.Command.GetType() == typeof(JValue)
                && ((JValue)dynamicChatMessage.Command).Type == JTokenType.String)
                    {
                    cmd = (string)dynamicChatMessage.Command;

                    dynamicChatMessage.Remove("Command");
                }

                //Create Message from dynamic object.
                instantMessage = (InstantMessage)dynamicChatMessage.ToObject<InstantMessage>();

                //If deserialization failed, return
                if (instantMessage == null)
                    return null;


                // Only the first attachment is used; when InstantMedia.Create does not report
                // SUCCESS the message is returned without media.
                if(ObjSupp.HasProperty(dynamicChatMessage, "Attachments") 
                    && (dynamicChatMessage.Attachments != null))
                {
                    InstantMedia media = new InstantMedia();
                    if (((InstantResult)media.Create(dynamicChatMessage.Attachments[0])).Status == InstantStatus.SUCCESS)
                    {
                        instantMessage.Media = media;
                    }
                }

                if (!string.IsNullOrEmpty(cmd))
                {
                    instantMessage.Command = JsonConvert.DeserializeObject<InstantCommand>(cmd);
                }

                return instantMessage;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Keeps Chat and ChatOid in step, unlike assigning Chat alone.
        /// </summary>
        internal void SetChat(InstantChat chat)
        {
            Chat = chat;
            ChatOid = chat.Oid;
        }


        public void SetReceiver(InstantUser receiver)
        {
            Receiver = receiver;
            UserReceiverOid = receiver.Oid;
        }

        public void SetSender(InstantUser sender)
        {
            Sender = sender;
            UserSenderOid = sender.Oid;
        }

        /// <summary>
        /// Hashes a new Guid and negates its absolute value, so an id returned here is never
        /// positive.
        /// </summary>
        private static int GetMessageUUID()
        {
            return -Math.Abs(Guid.NewGuid().GetHashCode());
        }

        /// <summary>
        /// Resolve message type with recipient user 
        /// </summary>
        public void ResolveType(InstantUser user, InstantChat chat)
        {
            // Chat is set here but ChatOid is not. Command messages return right after, so they
            // get no receiver from this method.
            RecipientType = (RecipientTypology) chat.Type;
            Chat = chat;

            if(Type == Typology.Command)
            {
                return;
            }

            // For an Individual chat the receiver is the chat's other participant relative to
            // Sender, so Sender must already be set.
            if (RecipientType == RecipientTypology.Individual)
            {
                SetReceiver(chat.GetInterlocutor(Sender));
            }

            // Direction is relative to the user passed in: if that user is the sender the message
            // is Outgoing, otherwise Incoming.
            if (Sender.Equals(user))
            {
                Type = Typology.Outgoing;
                return;
            }

            Type = Typology.Incoming;
        }

        #endregion
        #region Serialize/Deserialize Message

        /// <summary>
        /// Serializes both the raw cmd string and the computed Command object; IsLoading is skipped
        /// by its JsonIgnore.
        /// </summary>
        public string Serialize()
        {
            return JsonConvert.SerializeObject(this);
        }

        public static InstantMessage Deserialize(string jsonMessage)
        {
            dynamic dynamicMessage = JsonConvert.DeserializeObject(jsonMessage);

            return InstantMessage.Create(dynamicMessage);
        }

        public static InstantMessage FromMQTTApplicationMessage(MqttApplicationMessage message)
        {
            // Extracts the payload text from the MQTT message and runs it through the same JSON
            // path as Deserialize, so a payload that cannot be mapped yields null.
            return Deserialize(InstantCore.Managers.Message.FromMQTTApplicationMessage(message).Payload);
        }

        #endregion

        #region Integrity and Safety
        /// <summary>
        /// Filters input message for safety: the text is kept as typed, since the JSON serializer
        /// already escapes its quotes for the broker and the service, and nothing unescapes a
        /// second backslash.
        /// </summary>
        /// <param name="csMessage"></param>
        /// <returns></returns>
        public static string FilterMessage(string csMessage)
        {
            return csMessage;
        }
        #endregion

        public string GetEntryFormatted()
        {
           return Entry.ToShortTimeString();
        }
        public void AttachMedia(InstantMedia media)
        {
            Media = media;
        }

        /// <summary>
        /// True only when Media is set and resolves to a non-empty URL for the given base path.
        /// </summary>
        public bool HasMedia(string basePath = "")
        {
            if(Media != null)
            {
                if (string.IsNullOrEmpty(Media.ResolveUrl(basePath)))
                    return false;

                return true;
            }
            return false;
        }

        /// <summary>
        /// Reads Media, Sender and Receiver without null checks, so all three must be set; the
        /// returned status is SUCCESS whenever the method completes. A missing command becomes the
        /// text "null" here, unlike GetModel.
        /// </summary>
        public InstantStatus BuildModel(out dynamic msgModel)
        {
            var attachmentModel = Media.BuildAttachmentModel();

            msgModel = new ExpandoObject();

            msgModel.Attachment = attachmentModel;
            msgModel.Oid = Oid;
            msgModel.Message = Message;
            msgModel.Sender = Sender;
            msgModel.UserSenderOid = Sender.Oid;
            msgModel.Receiver = Receiver;
            msgModel.UserReceiverOid = Receiver.Oid;
            msgModel.Type = Type;
            msgModel.State = State;
            msgModel.RecipientType = RecipientType;
            msgModel.Entry = Entry;
            msgModel.Command = JsonConvert.SerializeObject(Command);

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// A plain message gets a localized first line for Image or Video media, then its text;
        /// e.g. an image with text "hi" gives "📷 " + the Photo string + "\nhi". Other media types
        /// add no line.
        /// </summary>
        public string GetMessageFormatted(ILanguageManager langManager)
        {
            string ret = "";

            if (!HasCommand())
            {
                //Format message
                if (HasMedia())
                {
                    switch (Media.Type)
                    {
                        case MediaType.Image:
                            ret += "📷 " + langManager.GetString("Photo", false) + "\n";
                            break;
                        case MediaType.Video:
                            ret += "🎞\uFE0F " + langManager.GetString("Video", false) + "\n";
                            break;
                    }
                }

                ret += Message;
            }
            else
            {
                // Only Flash, Bleep and Joined produce text; STATUS, ONLINE, OFFLINE, IS_TYPING
                // and any other command leave the result empty.
                switch (Command.Command)
                {
                    case FLASH_COMMAND:
                        ret = "⚡ Flash";
                        break;

                    case BLEEP_COMMAND:
                        ret = "🔔 Bleep";
                        break;

                    case JOINED:
                        ret = Sender.Username + " " + langManager.GetString("Joined", false);
                        break;

                }
            }

            return ret;
        }

        /// <summary>
        /// Identity is the Oid alone. Being an overload taking InstantMessage rather than an
        /// override, it is not used by calls that go through object.Equals.
        /// </summary>
        public bool Equals(InstantMessage msg)
        {
            return Oid == msg.Oid;
        }
        public void AddCommand(InstantCommand cmd)
        {
            Command = cmd;
        }

        public bool HasCommand()
        {
            return Command != null;
        }

        /// <summary>
        /// Type is set to Command after CreateNewToSend, so ResolveType has already run as for a
        /// normal message, setting the receiver for Individual chats.
        /// </summary>
        public static InstantMessage CreateBleepCommandMessage(InstantUser sender, InstantChat chat)
        {
            var msg = CreateNewToSend(sender, "", chat);
            msg.Type = Typology.Command;

            msg.AddCommand(new InstantCommand(BLEEP_COMMAND));

            return msg;
        }

        public static InstantMessage CreateFlashCommandMessage(InstantUser sender, InstantChat chat)
        {
            var msg = CreateNewToSend(sender, "", chat);
            msg.Type = Typology.Command;

            msg.AddCommand(new InstantCommand(FLASH_COMMAND));

            return msg;
        }

        /// <summary>
        /// Receiver is set through the initializer, so UserReceiverOid stays 0; no chat is
        /// attached, so ChatOid stays 0 too.
        /// </summary>
        public static InstantMessage CreateStatusRequestCommandMessage(InstantUser sender, InstantUser receiver)
        {
            var msg = new InstantMessage(sender, "")
            {
                Type = Typology.Command,
                Receiver = receiver,
                Sender = sender
            };

            msg.AddCommand(new InstantCommand(STATUS));

            return msg;
        }

        public static InstantMessage CreateStatusResponseCommandMessage(InstantUser sender, UserStatus state)
        {
            var msg = new InstantMessage(sender, "");
            msg.Type = Typology.Command;
            msg.Sender = sender;

            string instantCmd = "";
            // Any UserStatus other than Online and Offline leaves an empty command name.
            switch (state)
            {
                case UserStatus.Online:
                    instantCmd = ONLINE;
                    break;
                case UserStatus.Offline:
                    instantCmd = OFFLINE;
                    break;
            }

            msg.AddCommand(new InstantCommand(instantCmd));

            return msg;
        }

        /// <summary>
        /// Chat is set through the initializer, so ChatOid is not updated. A failure while
        /// building, such as a null sender, returns null.
        /// </summary>
        public static InstantMessage CreateTypingCommandMessage(InstantUser sender, InstantChat chat)
        {
            try
            {
                var msg = new InstantMessage(sender, "")
                {
                    Type = Typology.Command,
                    Chat = chat
                };

                msg.AddCommand(new InstantCommand(IS_TYPING));

                return msg;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Has no chat or receiver; only the sender and the JOINED command are set.
        /// </summary>
        public static InstantMessage CreateJoinedCommandMessage(InstantUser sender)
        {
            var msg = new InstantMessage(sender, "")
            {
                Type = Typology.Command
            };

            msg.AddCommand(new InstantCommand(JOINED));
            return msg;
        }

        /// <summary>
        /// Unlike BuildModel, a missing command gives an empty string and Media may be null; Topic
        /// and ChatOid are included too.
        /// </summary>
        internal object GetModel()
        {
            return new
            {
                Oid = Oid,
                ChatOid = ChatOid,
                Command = Command != null ? JsonConvert.SerializeObject(Command): "",
                Entry = Entry,
                Media = Media,
                MediaOid = MediaOid,
                Message = Message,
                Receiver = Receiver,
                Sender = Sender,
                Type = Type,
                State = State,
                RecipientType = RecipientType,
                Topic = Topic
            };
        }

        /// <summary>
        /// Pairs an Oid with a Status and carries no other message data.
        /// </summary>
        public class MessageState
        {
            public int Oid { get; set; }

            public Status State { get; set; }
        }
    }
}
