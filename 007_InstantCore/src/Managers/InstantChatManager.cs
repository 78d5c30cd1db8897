/*
 * Runs the chat side of the client. Incoming MQTT messages are parsed and dispatched by command or
 * delivery state into events, and the chats, messages, media and blocked users are kept in a local
 * SQLite database. Messages and state updates go out through per-provider service objects, and
 * presence and typing signals are published directly over MQTT. The constructor wires the MQTT
 * handlers, opens the database and loads the stored accesses. Every reconnect announces presence,
 * pulls pending messages and reconciles stored message states. Shared state is the per-provider
 * access and service caches, ActiveChat and an outgoing queue, which lets only its head message be
 * sent at a time.
 */
using MQTTnet;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net.Http;
using SQLite;
using System.IO;
using System.Linq;
using SQLiteNetExtensions.Extensions;
using InstantCore.Models;
using InstantCore.Social;
using InstantCore.Social.Models;
using InstantCore.Support;
using System.Threading.Tasks;
using System.Linq.Expressions;
using MQTTnet.Client;

namespace InstantCore.Managers
{
    public class InstantChatManager
    {
        /// <summary>
        /// Its MessageReceived and ConnectionChanged events are hooked in the constructor.
        /// Subscriptions and status publishes go through it as well.
        /// </summary>
        MQTTManager mqtt;
        InstantAppDataManager dataManager;

        string storageFolder;
        string galleryFolder;
        string logFile;
        string databasePath;
        /// <summary>
        /// Joined to storageFolder both when the connection is opened and when the file is backed
        /// up.
        /// </summary>
        string dbFileName = "chat.db3";
        /// <summary>
        /// Opened in serialized mode (FullMutex), which matters because it is used from MQTT event
        /// handlers and from Task.Run bodies at the same time.
        /// </summary>
        SQLiteConnection DB;

        public event EventHandler<InstantMessage> MessageReceived;
        public event EventHandler<MessageSentEventArgs> MessageSent;
        public event EventHandler<InstantMessage> MessageBeenReceived;
        public event EventHandler<InstantMessage> MessageBeenSeen;
        public event EventHandler<InstantMessage> FlashReceived;
        public event EventHandler<InstantMessage> BleepReceived;
        public event EventHandler<UserStatusChangedEventArgs> UserStatusChanged;
        public event EventHandler<MediaMessageDownloadedEventArgs> MessageMediaDownloaded;
        public List<InstantChat> Chats { get; private set; } = new List<InstantChat>();
        /// <summary>
        /// Only SetChatActive changes this, and only for individual chats. The reconnect handler
        /// reads it to refresh the interlocutor's status.
        /// </summary>
        public InstantChat ActiveChat;

        /// <summary>
        /// Outgoing messages in send order. SendMessage only transmits the message at index 0, and
        /// popQueue removes that entry after a successful send.
        /// </summary>
        List<InstantMessage> messageQueue = new List<InstantMessage>();

        /// <summary>
        /// When false, SendOnline returns CANCELED without publishing. SendOffline does not check
        /// it.
        /// </summary>
        bool callingApplicationIsActive = true;
        /// <summary>
        /// One logged-in service per provider, filled lazily by resolveService. A cached service is
        /// reused without checking the token again.
        /// </summary>
        List<DradarixService> services = new List<DradarixService>();

        /// <summary>
        /// The current user for each provider. It is seeded by fetchProfiles and extended by
        /// resolveAccess, and lookups take the first entry whose Provider is equal.
        /// </summary>
        List<InstantUser> accesses = new List<InstantUser>();

        List<BlockedUser> _cBlockedUsers = new List<BlockedUser>();

        /// <summary>
        /// Target language for incoming text. Incoming text is translated only when the detected
        /// language differs from this value.
        /// </summary>
        public static string CurrentLanguageCode;

        /// <summary>
        /// storageFolder must be assigned before initLog and initDB, because both build their file
        /// paths from it. fetchProfiles then seeds the access cache, so later lookups can skip the
        /// data manager.
        /// </summary>
        public InstantChatManager(MQTTManager mqttManager, InstantAppDataManager dataManager, string storageDirectory, string galleryDirectory)
        {
            this.mqtt = mqttManager;
            this.mqtt.MessageReceived += Mqtt_MessageReceived;
            this.mqtt.ConnectionChanged += Mqtt_ConnectionChanged;
            this.dataManager = dataManager;

            this.storageFolder = storageDirectory;
            this.galleryFolder = galleryDirectory;

            initLog();
            initDB();

            fetchProfiles();
        }

        #region Utils
        /// <summary>
        /// These helpers only forward to the data manager, which owns the charge counts and how
        /// they change.
        /// </summary>
        public void SetDradarixDefaults(DradarixObj dradarix)
        {
            dataManager.SetDefaultChatValues(dradarix);
        }

        public int GetRemainingBleepCharges(InstantDescriptor dradarix)
        {
            return dataManager.GetRemainingBleepCharges(dradarix);
        }

        public void DecreaseRemainingBleepCharges(InstantDescriptor dradarix)
        {
            dataManager.DecreaseBleepCharges(dradarix);
        }

        public int GetRemainingFlashCharges(InstantDescriptor dradarix)
        {
            return dataManager.GetRemainingFlashCharges(dradarix);
        }

        public void DecreaseRemainingFlashCharges(InstantDescriptor dradarix)
        {
            dataManager.DecreaseFlashCharges(dradarix);
        }
        #endregion

        #region Communication
        /// <summary>
        /// The out variable shadows the field, hence this.accesses. If the stored accesses can't be
        /// read, the cache stays empty and resolveAccess fills it one provider at a time through
        /// dataManager.GetUser.
        /// </summary>
        void fetchProfiles()
        {
            if (dataManager.GetStoredAccesses(out var accesses) == InstantStatus.SUCCESS)
            {
                this.accesses.AddRange(accesses);
            }
        }

        /// <summary>
        /// Payloads that FromMQTTApplicationMessage turns into null are dropped. Any exception from
        /// parsing, or from the part of MQTTDispatch that runs before its first await, is caught
        /// and discarded here.
        /// </summary>
        private void Mqtt_MessageReceived(object sender, MqttApplicationMessageReceivedEventArgs e)
        {
            try
            {
                InstantMessage msg = InstantMessage.FromMQTTApplicationMessage(e.ApplicationMessage);
                if (msg == null)
                    return;

                MQTTDispatch(msg);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only the Connected state triggers work. Other states fall through the switch.
        /// </summary>
        private void Mqtt_ConnectionChanged(object sender, MQTTConnectionChangedEventArgs e)
        {
            switch (e.State)
            {
                case MQTTConnectionState.Connected:
                    // For an active individual chat, a status request goes to the interlocutor
                    // first. If the access lookup fails at that point, the method returns, and
                    // none of the reconnect steps below run.
                    if (GetActiveChat(out var chat) == InstantStatus.SUCCESS)
                    {
                        if (chat.Type == InstantChatType.Individual)
                        {
                            if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                                return;

                            InstantUser interlocutor = chat.GetInterlocutor(currentUser);
                            CheckStatus(interlocutor);
                        }
                    }
                    // None of these calls are awaited. GetPendingMessages and CheckMessagesStates
                    // also hand their work to Task.Run, so this handler returns before they
                    // finish.
                    SendOnline();
                    GetPendingMessages();
                    CheckMessagesStates();
                    break;
            }
        }

        /// <summary>
        /// Every message must first resolve a current access for its sender's provider, and senders
        /// in the BlockedUser table are dropped. After that, commands become status or alert
        /// events, and ordinary messages are handled by their State. A Sent message is new incoming
        /// content. Received and Seen are acknowledgements that update the local row.
        /// </summary>
        async void MQTTDispatch(InstantMessage message)
        {
            if (resolveAccess(message.Sender.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return;

            if (IsUserBlocked(message.Sender))
                return;

            switch (message.Type)
            {
                case InstantMessage.Typology.Command:
                    // Commands whose sender equals the current user raise nothing, so this
                    // client's own commands arriving on a shared topic are ignored.
                    if (!message.Sender.Equals(currentUser))
                    {
                        // Command strings not listed below are ignored.
                        switch (message.Command.Command)
                        {
                            // FLASH and BLEEP first raise the generic MessageReceived and then
                            // their specific event, in that order.
                            case "FLASH":
                                MessageReceived?.Invoke(this, message);
                                FlashReceived?.Invoke(this, message);
                                break;
                            case "BLEEP":
                                MessageReceived?.Invoke(this, message);
                                BleepReceived?.Invoke(this, message);
                                break;
                            // A status request is answered by publishing Online on the status
                            // topic of every stored access. CheckStatus relies on this reply.
                            case "STATUS":
                                SendOnline();
                                break;
                            case "ONLINE":
                                UserStatusChanged?.Invoke(this, new UserStatusChangedEventArgs(message.Sender, UserStatus.Online));
                                break;
                            case "OFFLINE":
                                UserStatusChanged?.Invoke(this, new UserStatusChangedEventArgs(message.Sender, UserStatus.Offline));
                                break;
                            case "IS_TYPING":
                                UserStatusChanged?.Invoke(this, new UserStatusChangedEventArgs(message.Sender, UserStatus.IsTyping));
                                break;
                            case "JOINED":
                                UserStatusChanged?.Invoke(this, new UserStatusChangedEventArgs(message.Sender, UserStatus.Joined));
                                break;
                        }
                    }
                    break;
                default:
                    switch (message.State)
                    {
                        case InstantCore.Social.InstantMessage.Status.Sent:
                            // Only messages from other users are processed. A Sent message from
                            // the current user is ignored.
                            if (!message.Sender.Equals(currentUser))
                            {

                                // Detection runs first, and translation happens only when the
                                // detected code differs from CurrentLanguageCode. For example, a
                                // detected language of "en" with CurrentLanguageCode "it" calls
                                // TranslateTextAsync(text, "it") and replaces Message with the
                                // result. If either step fails, the original text is kept.
                                InstantTranslator.DetectResult detectResult = await InstantTranslator.DetectLanguageAsync(message.Message);
                                if (detectResult.Status == InstantStatus.SUCCESS)
                                {
                                    if (CurrentLanguageCode != detectResult.DetectedLanguage)
                                    {
                                        var translation = await InstantTranslator.TranslateTextAsync(message.Message, CurrentLanguageCode);
                                        if (translation.Status == InstantStatus.SUCCESS)
                                        {
                                            message.Message = translation.Translation.TranslatedText;
                                        }
                                    }
                                }
                                // The Received acknowledgement is sent to the server before the
                                // message is stored locally. Its result is not checked.
                                NotifyMessageReceived(message, message.Sender);

                                // GetChat returns the stored chat with the sender, or a new chat
                                // object. AddMessageToChat then adds the message and persists it.
                                InstantChat chatActive = GetChat(message);
                                AddMessageToChat(message, chatActive);

                                MessageReceived?.Invoke(this, message);

                                // The download is not awaited. Its outcome is reported later
                                // through MessageMediaDownloaded.
                                if (message.HasMedia())
                                {
                                    DownloadMessageMediaToGallery(message);
                                }
                            }

                            break;
                        case InstantCore.Social.InstantMessage.Status.Received:
                            {
                                // The stored row with this message's Oid takes the state carried
                                // by the incoming message. The event below is raised with the
                                // incoming object, not the reloaded row.
                                UpdateMessageState(message, false);
                                MessageBeenReceived?.Invoke(this, message);
                            }
                            break;
                        case InstantCore.Social.InstantMessage.Status.Seen:
                            {
                                UpdateMessageState(message, false);
                                MessageBeenSeen?.Invoke(this, message);
                            }
                            break;
                    }
                    break;
            }
        }
        #endregion

        #region Database handle for Offline friendly Features
        /// <summary>
        /// Sets the log path under the storage folder. writeLog and ReadLog depend on it being set
        /// first.
        /// </summary>
        void initLog()
        {
            logFile = Path.Combine(storageFolder, "chat.log");
            if (File.Exists(logFile))
            {
                string logData = File.ReadAllText(logFile);
            }
        }

        /// <summary>
        /// Each entry is the exception message, then the stack trace when there is one, then the
        /// local short time. File.AppendAllText creates the file if it does not exist.
        /// </summary>
        void writeLog(Exception ex)
        {
            string message = ex.Message;
            if (!string.IsNullOrEmpty(ex.StackTrace))
            {
                message += "\n STACK TRACE: " + ex.StackTrace;
            }
            message += " " + DateTime.Now.ToShortTimeString();
            File.AppendAllText(logFile, message);
        }

        /// <summary>
        /// Returns an empty string when nothing has been logged yet.
        /// </summary>
        public string ReadLog()
        {
            if (!File.Exists(logFile))
                return string.Empty;
            return File.ReadAllText(logFile);
        }

        /// <summary>
        /// The connection must exist before the tables can be created.
        /// </summary>
        void initDB()
        {
            initDBConnection();

            initDBTables();
        }

        void initDBConnection()
        {
            databasePath = Path.Combine(storageFolder, dbFileName);
            // Create makes the file on first run, and FullMutex selects serialized threading. The
            // final false is storeDateTimeAsTicks, so DateTime columns are stored as text rather
            // than ticks.
            DB = new SQLiteConnection(databasePath, SQLiteOpenFlags.Create | SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.FullMutex, false);
        }

        /// <summary>
        /// Removes the database file from disk when it exists.
        /// </summary>
        public void DisposeDB()
        {
            if (File.Exists(databasePath))
                File.Delete(databasePath);
        }

        /// <summary>
        /// Runs on every start. sqlite-net's CreateTable creates a missing table and adds any new
        /// columns to an existing one.
        /// </summary>
        void initDBTables()
        {
            DB.CreateTable<InstantChat>();
            DB.CreateTable<InstantUser>();
            DB.CreateTable<BlockedUser>();
            DB.CreateTable<InstantMessage>();
            DB.CreateTable<UserChat>();
            DB.CreateTable<InstantMedia>();
            DB.CreateTable<InstantProvider>();
        }

        /// <summary>
        /// Gives records a temporary negative id before the server assigns one, counting down from
        /// -1. The smallest negative Oid in the named table is read, and the next lower value is
        /// returned. For example, if the smallest is -3, the result is -4, and with no negative
        /// rows the result is -1. Rows are mapped to InstantChat only so their Oid can be read, and
        /// callers pass "Chats" or "Messages".
        /// </summary>
        int resolveDBId(string table)
        {
            List<InstantChat> chats = DB.Query<InstantChat>("SELECT * FROM " + table + " WHERE Oid < 0 ORDER BY Oid ASC LIMIT 1");
            if (!chats.Any())
            {
                return -1;
            }
            else
            {
                return chats.First().Oid - 1;
            }
        }

        /// <summary>
        /// Loads every chat with its related rows, recursively. On failure the error is logged and
        /// chats stays null.
        /// </summary>
        public InstantStatus GetLocallyStoredChats(out List<InstantChat> chats)
        {
            chats = null;
            try
            {
                chats = DB.GetAllWithChildren<InstantChat>(null, true);
                return InstantStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                writeLog(ex);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// A chat is written only while its Oid is 0, meaning it has not been stored yet.
        /// Individual chats get a negative temporary id first, while other chat types are inserted
        /// with Oid 0 for the database to number. The message itself is always inserted or replaced
        /// together with its children.
        /// </summary>
        public InstantStatus StoreLocally(InstantMessage message, InstantChat chat)
        {
            try
            {
                if (chat.Oid == 0)
                {
                    if (chat.Type == InstantChatType.Individual)
                    {
                        chat.Oid = resolveDBId("Chats");
                    } //else let db do his job creating id
                    DB.InsertOrReplaceWithChildren(chat, true);
                }
                DB.InsertOrReplaceWithChildren(message, true);

                return InstantStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                writeLog(ex);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Only does work when previousOid is given. In that case the row under the old id is
        /// deleted and the message is stored under its current Oid. For example, a message kept
        /// locally as -5 that the server saved as 120 loses row -5 and gains row 120. Without
        /// previousOid nothing is written, and SUCCESS is still returned.
        /// </summary>
        public InstantStatus UpdateChatMessage(InstantUser currentAccess, InstantChat chat, InstantMessage message, int? previousOid = null)
        {
            try
            {
                if (chat == null)
                {
                    return InstantStatus.CANCELED;
                }

                if (previousOid != null)
                {
                    DB.Delete<InstantMessage>(previousOid);
                    DB.InsertOrReplaceWithChildren(message, true);
                }
                return InstantStatus.SUCCESS;
            }
            catch (Exception e)
            {
                writeLog(e);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Uses the message's own Oid and State, so the caller must set State before calling.
        /// </summary>
        public InstantStatus UpdateMessageState(InstantMessage message, bool notify = false)
        {
            try
            {
                return UpdateMessageState(message.Oid, message.State, notify);
            }
            catch (Exception e)
            {
                writeLog(e);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// The stored row is reloaded, its state changed and written back, and CANCELED is returned
        /// when no row has that id. With notify set, only the Received and Seen states raise
        /// events, and those events carry the reloaded row.
        /// </summary>
        public InstantStatus UpdateMessageState(int messageId, InstantMessage.Status state, bool notify = false)
        {
            try
            {
                InstantMessage msg = DB.FindWithChildren<InstantMessage>(messageId, true);
                if (msg == null)
                {
                    return InstantStatus.CANCELED;
                }

                msg.State = state;
                DB.UpdateWithChildren(msg);

                if (notify)
                {
                    switch (state)
                    {
                        case InstantMessage.Status.Received:
                            MessageBeenReceived?.Invoke(this, msg);
                            break;
                        case InstantMessage.Status.Seen:
                            MessageBeenSeen?.Invoke(this, msg);
                            break;
                    }
                }
                return InstantStatus.SUCCESS;
            }
            catch (Exception e)
            {
                writeLog(e);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Returns at once and does the work on a background task. Outgoing messages and messages
        /// that are already Seen are skipped. Each remaining message is reported as seen to the
        /// server first and is updated locally only after the server call succeeds.
        /// </summary>
        public void SetChatMessagesSeen(InstantUser currentAccess, InstantChat chat, params InstantMessage[] messages)
        {
            try
            {
                Task.Run(() =>
                {
                    foreach (InstantMessage message in messages)
                    {
                        if (message.Type != InstantMessage.Typology.Outgoing && message.State != InstantMessage.Status.Seen)
                        {
                            if (NotifyMessageSeen(message, chat) == InstantStatus.SUCCESS)
                            {
                                // NotifyMessageSeen has already set message.State to Seen on
                                // success, so Seen is the state written here.
                                UpdateMessageState(message, false);
                            }
                        }
                    }
                });
            }
            catch (Exception e)
            {
                writeLog(e);
            }
        }

        public InstantStatus GetChatLastMessage(InstantChat chat, out InstantMessage msg)
        {
            msg = null;
            // The newest message for the chat, by entry, is fetched. With LIMIT 1, the Last call
            // below picks that single row.
            var messages = DB.Query<InstantMessage>("SELECT * FROM Messages WHERE chat = ? ORDER BY entry DESC LIMIT 1", chat.Oid);
            if (messages == null)
            {
                return InstantStatus.NO_ITEM_FIND;
            }
            if (!messages.Any())
            {
                return InstantStatus.NO_ITEM_FIND;
            }

            msg = messages.Last();
            // The row is reloaded with its direct children only (non-recursive).
            msg = DB.GetWithChildren<InstantMessage>(msg.Oid, false);
            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Counts stored messages in the chat that are not Seen, were not sent by the current
        /// access, and have a nonzero sender Oid. Returns 0 when no access resolves for the chat's
        /// provider.
        /// </summary>
        public int GetChatUnreadMessagesCount(InstantChat chat)
        {
            if (resolveAccess(chat.Provider, out var currentAccess) != InstantStatus.SUCCESS)
                return 0;

            int unreadCount = DB.Table<InstantMessage>().Count(prop => prop.ChatOid == chat.Oid && prop.State != InstantMessage.Status.Seen && prop.UserSenderOid != currentAccess.Oid && prop.UserSenderOid != 0);
            return unreadCount;
        }

        /// <summary>
        /// The file name falls back to the name taken from the remote link. The combined path must
        /// stay inside the gallery folder, so a name such as "../x.jpg" gives INVALID_PARAMETER.
        /// Validation failures return without raising MessageMediaDownloaded. Successful and failed
        /// downloads both raise it.
        /// </summary>
        public async Task<InstantStatus> DownloadMessageMediaToGallery(InstantMessage message)
        {
            if (message.Media == null)
                return InstantStatus.INVALID_PARAMETER;

            if (string.IsNullOrEmpty(message.Media.HyperLink))
                return InstantStatus.INVALID_PARAMETER;

            if (string.IsNullOrEmpty(message.Media.FileName))
                message.Media.FileName = message.Media.GetRemoteFileName();

            string localPath = Path.Combine(galleryFolder, message.Media.FileName);
            if (!isInsideFolder(galleryFolder, localPath))
                return InstantStatus.INVALID_PARAMETER;

            InstantStatus status = await RESTManager.DownloadFile(message.Media.HyperLink, localPath);
            if (status == InstantStatus.SUCCESS)
            {
                // Only a successful download records LocalUrl and writes the media row.
                message.Media.LocalUrl = localPath;

                DB.InsertOrReplace(message.Media);
                DB.Update(message.Media);
            }
            MessageMediaDownloaded?.Invoke(this, new MediaMessageDownloadedEventArgs(status, message));

            return status;
        }

        /// <summary>
        /// Both paths are made absolute, and a trailing separator is added to the base so that a
        /// sibling folder sharing the prefix does not match. For example, a gallery at /data/gal
        /// does not contain /data/gallery2/x. The comparison ignores case, an empty folder means
        /// the current directory, and any exception from path resolution gives false.
        /// </summary>
        private static bool isInsideFolder(string folder, string path)
        {
            try
            {
                string basePath = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    basePath += Path.DirectorySeparatorChar;
                string fullPath = Path.GetFullPath(path);
                return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion

        #region Subscriptions
        /// <summary>
        /// Returns NO_ITEM_FIND when the user has no status topic. Otherwise it returns the
        /// subscribe result.
        /// </summary>
        public async Task<InstantStatus> JoinUserStatusTopic(InstantUser user)
        {
            if (string.IsNullOrEmpty(user.GetStatusTopic()))
                return InstantStatus.NO_ITEM_FIND;

            return await mqtt.Subscribe(user.GetStatusTopic());
        }

        public async Task<InstantStatus> LeaveUserStatusTopic(InstantUser user)
        {
            if (string.IsNullOrEmpty(user.GetStatusTopic()))
                return InstantStatus.NO_ITEM_FIND;

            return await mqtt.Unsubscribe(user.GetStatusTopic());
        }

        public async Task<InstantStatus> JoinDradarixChatRoom(DradarixObj dradarix)
        {
            if (string.IsNullOrEmpty(dradarix.GetChatRoomTopic()))
                return InstantStatus.NO_ITEM_FIND;

            return await mqtt.Subscribe(dradarix.GetChatRoomTopic());
        }

        /// <summary>
        /// Subscribes to the chat's Identifier as given, without checking for an empty value.
        /// </summary>
        public async Task<InstantStatus> JoinChat(InstantChat chat)
        {
            return await mqtt.Subscribe(chat.Identifier);
        }

        public async Task<InstantStatus> JoinUserOwnChannel(InstantUser user)
        {
            if (string.IsNullOrEmpty(user.GetMessagingTopic()))
                return InstantStatus.NO_ITEM_FIND;

            return await mqtt.Subscribe(user.GetMessagingTopic());
        }
        #endregion

        #region Chat Methods
        /// <summary>
        /// Every unsaved chat gets a negative temporary id here, whatever its type. StoreLocally
        /// does that only for individual chats.
        /// </summary>
        void addChat(InstantChat chat)
        {
            if (chat.Oid == 0)
            {
                chat.Oid = resolveDBId("Chats");
            }
            DB.InsertOrReplaceWithChildren(chat, true);
        }

        /// <summary>
        /// The identifier of a one-to-one chat is built from the current user and the other user. A
        /// match is then reloaded with all related rows, recursively.
        /// </summary>
        InstantStatus findChat(InstantUser user, out InstantChat chat)
        {
            chat = null;

            if (resolveAccess(user.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            string chatIdentifier = InstantUser.GetUsersChatTopic(currentUser, user);
            chat = DB.Find<InstantChat>(prop => prop.Identifier == chatIdentifier);

            if (chat == null)
                return InstantStatus.NO_ITEM_FIND;

            chat = DB.GetWithChildren<InstantChat>(chat.Oid, true);

            return InstantStatus.SUCCESS;
        }

        InstantStatus findChat(DradarixObj dradarix, out InstantChat chat)
        {
            chat = null;
            chat = DB.Find<InstantChat>(prop => prop.Identifier == dradarix.GetChatRoomTopic());

            if (chat == null)
                return InstantStatus.NO_ITEM_FIND;

            chat = DB.GetWithChildren<InstantChat>(chat.Oid, true);

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Unlike the other lookups, this one also sorts the loaded messages by Entry, oldest
        /// first.
        /// </summary>
        InstantStatus findChat(InstantChatDescriptor descriptor, out InstantChat chat)
        {
            chat = null;
            chat = DB.Find<InstantChat>(prop => prop.Identifier == descriptor.Identifier);

            if (chat == null)
                return InstantStatus.NO_ITEM_FIND;

            chat = DB.GetWithChildren<InstantChat>(chat.Oid, true);
            chat.Messages = chat.Messages.OrderBy(prop => prop.Entry).ToList();

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// For Received or Seen acknowledgements of our own messages, the chat is found through the
        /// receiver, meaning the other party. Otherwise it is found through the sender. For
        /// example, a Seen state from user B for our message carries B as Receiver, while a new
        /// Sent message from B carries B as Sender. Returns null for other recipient types.
        /// </summary>
        public InstantChat GetChat(InstantMessage message)
        {
            InstantChat chat;
            switch (message.RecipientType)
            {
                case InstantMessage.RecipientTypology.Individual:
                    if (message.State == InstantMessage.Status.Received || message.State == InstantMessage.Status.Seen)
                    {
                        chat = GetChat(message.Receiver);
                    }
                    else
                    {
                        chat = GetChat(message.Sender);
                    }
                    break;
                case InstantMessage.RecipientTypology.Group:
                    // Group messages carry their chat id directly; a chat not stored here gives null.
                    chat = DB.FindWithChildren<InstantChat>(message.ChatOid, recursive: true);
                    break;
                default:
                    return null;
            }
            return chat;
        }

        /// <summary>
        /// Replaces chat.Messages with every stored message of that chat, loaded recursively.
        /// </summary>
        public InstantStatus GetChatMessages(InstantChat chat, int? take = null, int? from = null)
        {
            try
            {
                chat.Messages = DB.GetAllWithChildren<InstantMessage>(prop => prop.ChatOid == chat.Oid, true);
                return InstantStatus.SUCCESS;
            }
            catch (Exception ex)
            {
                writeLog(ex);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// Returns the stored chat or a new InstantChat between the current user and this user. The
        /// new one is not written to the database here.
        /// </summary>
        public InstantChat GetChat(InstantUser user)
        {
            if (resolveAccess(user.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return null;

            if (findChat(user, out var chat) != InstantStatus.SUCCESS)
            {
                chat = new InstantChat(currentUser, user);
            }

            return chat;
        }

        public InstantChat GetChat(DradarixObj dradarix)
        {
            if (findChat(dradarix, out var chat) != InstantStatus.SUCCESS)
            {
                chat = new InstantChat(dradarix);
            }
            return chat;
        }

        public InstantChat GetChat(InstantChatDescriptor descriptor)
        {
            if (findChat(descriptor, out var chat) != InstantStatus.SUCCESS)
            {
                chat = new InstantChat(descriptor);
            }
            return chat;
        }

        public InstantStatus GetActiveChat(out InstantChat chat)
        {
            chat = ActiveChat;
            if (ActiveChat == null)
                return InstantStatus.NO_ITEM_FIND;

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Only individual chats change ActiveChat. Deactivating clears it no matter which chat was
        /// active. The subscribe, unsubscribe and status calls are not awaited.
        /// </summary>
        public void SetChatActive(InstantChat chat, bool isActive)
        {
            if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return;

            switch (chat.Type)
            {
                case InstantChatType.Individual:
                    InstantUser interlocutor = chat.GetInterlocutor(currentUser);
                    if (isActive)
                    {
                        ActiveChat = chat;
                        JoinUserStatusTopic(interlocutor);
                        CheckStatus(interlocutor);
                    }
                    else
                    {
                        ActiveChat = null;
                        LeaveUserStatusTopic(interlocutor);
                    }
                    break;
            }
        }

        /// <summary>
        /// The message's type is resolved against the current user and chat before it is stored. A
        /// negative Oid is replaced with a fresh, lower temporary id: if the table's smallest is
        /// -7, the message gets -8. The result of StoreLocally is not checked, and exceptions
        /// return FAILED without a log entry.
        /// </summary>
        public InstantStatus AddMessageToChat(InstantMessage message, InstantChat chat, bool updateDB = true)
        {
            try
            {
                if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                    return InstantStatus.FAILED;

                message.ResolveType(currentUser, chat);

                if (message.Oid < 0)
                {
                    message.Oid = resolveDBId("Messages");
                }

                chat.AddMessage(message);

                if (updateDB)
                {
                    StoreLocally(message, chat);
                }
                return InstantStatus.SUCCESS;
            }
            catch (Exception)
            {
                return InstantStatus.FAILED;
            }
        }

        public InstantStatus SendMessage(InstantMessage message, InstantChat chat)
        {
            // The message is queued unless an equal one is already present. Anything that is not
            // at the head returns SUCCESS without being sent yet. It goes out later, when
            // processQueue reaches it after earlier sends succeed. If the head fails, it stays in
            // place, so other messages only queue until this message is sent again.
            addMessageToQueue(message);
            if (!checkMessageQueue(message))
            {
                return InstantStatus.SUCCESS;
            }

            // The id before sending is kept because sendMessage may change Oid to the server's id.
            // UpdateChatMessage needs the old id to remove the temporary local row.
            int oldOid = message.Oid;

            InstantStatus status;
            status = resolveAccess(chat.Provider, out var currentAccess);
            if (status != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            if (chat.Type == InstantChatType.Individual)
            {
                message.SetReceiver(chat.GetInterlocutor(currentAccess));
            }

            // The access token is only used when no logged-in service is cached yet for this
            // provider.
            status = resolveService(chat.Provider, currentAccess.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            status = sendMessage(chat.Identifier, message, currentAccess, service);
            // On success the local row is re-keyed, the event fires, and the head is removed. The
            // next queued message is then sent, which recurses through SendMessage until the queue
            // is empty or a send fails.
            if (status == InstantStatus.SUCCESS)
            {
                UpdateChatMessage(currentAccess, chat, message, oldOid);
                MessageSent?.Invoke(this, new MessageSentEventArgs(message));

                popQueue();

                processQueue();
            }

            return status;
        }

        /// <summary>
        /// Reports the message as Received to the server through the provider's service.
        /// </summary>
        public InstantStatus NotifyMessageReceived(InstantMessage message, InstantUser user)
        {
            InstantStatus status = resolveAccess(user.Provider, out var currentAccess);
            if (status != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            status = resolveService(user.Provider, currentAccess.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            return sendMessageStatusResponse(message, InstantMessage.Status.Received, service);
        }

        /// <summary>
        /// Besides informing the server, a successful call sets the caller's message State to Seen.
        /// SetChatMessagesSeen relies on that.
        /// </summary>
        public InstantStatus NotifyMessageSeen(InstantMessage message, InstantChat chat)
        {
            InstantStatus status = resolveAccess(chat.Provider, out var currentAccess);
            if (InstantStatus.SUCCESS != status)
                return InstantStatus.FAILED;

            status = resolveService(chat.Provider, currentAccess.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            status = sendMessageStatusResponse(message, InstantMessage.Status.Seen, service);

            if (status == InstantStatus.SUCCESS)
            {
                message.State = InstantMessage.Status.Seen;
            }
            return status;
        }

        /// <summary>
        /// The media is uploaded first through the provider's service, which may replace the media
        /// object. The result is then sent as a normal message through the queue. The message must
        /// carry media with data, or the method returns INVALID_PARAMETER.
        /// </summary>
        public InstantStatus SendMediaMessage(ref InstantMessage msg, InstantChat chat)
        {
            InstantStatus status = resolveAccess(chat.Provider, out var currentAccess);
            if (status != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            if (msg.Media.HasData() == false)
                return InstantStatus.INVALID_PARAMETER;

            InstantMedia media = msg.Media;
            InstantResult response;

            status = resolveService(chat.Provider, currentAccess.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            response = service.UploadMedia(ref media, "tblchatmessage");
            if (!response.Is(InstantStatus.SUCCESS))
                return response.Status;

            if (msg == null)
                msg = new InstantMessage();

            msg.Media = media;

            return SendMessage(msg, chat);
        }

        /// <summary>
        /// Reads the stored accesses fresh from the data manager, not from the cache. An Online
        /// status is published on each access's status topic. The publishes are not awaited, so
        /// SUCCESS does not mean they were delivered.
        /// </summary>
        public async Task<InstantStatus> SendOnline()
        {
            if (!callingApplicationIsActive)
                return InstantStatus.CANCELED;

            InstantStatus status;
            status = dataManager.GetStoredAccesses(out var accesses);
            if (status != InstantStatus.SUCCESS)
                return status;

            foreach (var cUser in accesses)
            {
                InstantMessage sMsg = InstantMessage.CreateStatusResponseCommandMessage(cUser, UserStatus.Online);
                sendState(cUser.GetStatusTopic(), sMsg);
            }

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// Mirrors SendOnline but skips the check on the calling application's active flag.
        /// </summary>
        public async Task<InstantStatus> SendOffline()
        {
            InstantStatus status;
            status = dataManager.GetStoredAccesses(out var accesses);
            if (status != InstantStatus.SUCCESS)
                return status;

            foreach (var cUser in accesses)
            {
                InstantMessage sMsg = InstantMessage.CreateStatusResponseCommandMessage(cUser, UserStatus.Offline);
                sendState(cUser.GetStatusTopic(), sMsg);
            }

            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// The typing command goes to each participant's messaging topic, except the current user
        /// and participants without a topic. Returns NO_ITEM_FIND when the chat has no
        /// participants.
        /// </summary>
        public InstantStatus SendTyping(InstantChat chat)
        {
            if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            InstantMessage message = InstantMessage.CreateTypingCommandMessage(currentUser, chat);

            if (chat.Participiants?.Count > 0)
            {
                foreach (var userTo in chat.Participiants)
                {
                    if (!userTo.Equals(currentUser) && !string.IsNullOrEmpty(userTo.GetMessagingTopic()))
                        sendState(userTo.GetMessagingTopic(), message);
                }
                return InstantStatus.SUCCESS;
            }

            return InstantStatus.NO_ITEM_FIND;
        }

        /// <summary>
        /// The request is published on the user's messaging topic. Its answer comes from the STATUS
        /// case in MQTTDispatch on the other side, which publishes Online on that side's status
        /// topic. That is why SetChatActive joins the status topic before calling this.
        /// </summary>
        public async Task<InstantStatus> CheckStatus(InstantUser user)
        {
            InstantStatus status = resolveAccess(user.Provider, out var currentUser);
            if (status != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            InstantMessage statusRequestMessage = InstantMessage.CreateStatusRequestCommandMessage(currentUser, user);
            if (string.IsNullOrEmpty(user.GetMessagingTopic()))
                return InstantStatus.NO_ITEM_FIND;

            return await sendState(user.GetMessagingTopic(), statusRequestMessage);
        }

        /// <summary>
        /// The flash is sent through the queued SendMessage, whose result is not checked. SUCCESS
        /// only means a current access was found, and msg is set even when the message is only
        /// queued.
        /// </summary>
        public InstantStatus SendFlash(InstantChat chat, out InstantMessage msg)
        {
            msg = null;
            if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            DradarixService service = new DradarixService(chat.Provider);
            msg = InstantMessage.CreateFlashCommandMessage(currentUser, chat);
            SendMessage(msg, chat);
            return InstantStatus.SUCCESS;
        }

        public InstantStatus SendBleep(InstantChat chat, out InstantMessage msg)
        {
            msg = null;

            if (resolveAccess(chat.Provider, out var currentUser) != InstantStatus.SUCCESS)
                return InstantStatus.FAILED;

            DradarixService service = new DradarixService(chat.Provider);
            msg = InstantMessage.CreateBleepCommandMessage(currentUser, chat);
            SendMessage(msg, chat);
            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// The state is set on a new InstantMessage built from the original, so the passed
        /// message's State is not changed here.
        /// </summary>
        InstantStatus sendMessageStatusResponse(InstantMessage message, InstantMessage.Status newState, DradarixService service)
        {
            InstantMessage updatedMessage = new InstantMessage(message);
            updatedMessage.State = newState;
            return service.UpdateMessageState(ref updatedMessage).Status;
        }

        /// <summary>
        /// Unsent messages and messages with a temporary negative id are submitted with Oid 0. For
        /// example, a local -4 goes out as 0, and the server may return a new id such as 57. On
        /// success the state becomes Sent. On failure the previous Oid is restored so it still
        /// matches the local row.
        /// </summary>
        InstantStatus sendMessage(string topic, InstantMessage message, InstantUser currentUser, DradarixService service)
        {
            message.SetSender(currentUser);
            message.Topic = topic;

            int oldOid = message.Oid;
            if (message.State == InstantMessage.Status.Unsent || oldOid < 0)
                message.Oid = 0;

            InstantResult result = service.SaveChatMessage(ref message);
            if (result.Status == InstantStatus.SUCCESS)
            {
                message.State = InstantMessage.Status.Sent;
            }
            else
            {
                message.Oid = oldOid;
            }
            return result.Status;
        }

        /// <summary>
        /// Returns FAILED before publishing if the MQTT client is not initialized. Otherwise the
        /// serialized message is published under this client's id.
        /// </summary>
        async Task<InstantStatus> sendState(string topic, InstantMessage message)
        {
            if (!mqtt.IsInitialized)
                return InstantStatus.FAILED;

            message.Topic = topic;

            Message mqttMessage = new Message(mqtt.ClientId, topic, message.Serialize());

            return await mqtt.Publish(mqttMessage);
        }

        void sendPendingMessages()
        {

        }

        /// <summary>
        /// Runs in the background. For each stored access, messages addressed to it that are still
        /// Sent on the server are fetched and stored in their chats. They are then marked Received
        /// in one batch. This path raises no MessageReceived events, unlike MQTTDispatch.
        /// </summary>
        public void GetPendingMessages()
        {
            Task.Run(() =>
            {
                if (dataManager.GetStoredAccesses(out var accesses) != InstantStatus.SUCCESS)
                    return;

                foreach (var cUser in accesses)
                {
                    if (GetUnreceivedMessages(cUser, out var messages) == InstantStatus.SUCCESS)
                    {
                        foreach (var message in messages)
                        {
                            InstantChat chat = GetChat(message);
                            AddMessageToChat(message, chat);
                        }

                        UpdateMessagesState(cUser, InstantMessage.Status.Received, messages.ToArray());
                    }
                }
            });
        }

        /// <summary>
        /// Asks the server for messages to this user in Sent state, oldest entry first. Messages
        /// from blocked senders are then removed, and the total count is not used.
        /// </summary>
        public InstantStatus GetUnreceivedMessages(InstantUser user, out List<InstantMessage> messages)
        {
            messages = null;

            InstantStatus status;
            status = resolveService(user.Provider, user.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            InstantResult result = service.GetChatMessages(new ChatMessageModelSearchCriteria()
            {
                OrderBy = "Entry", OrderWay = EnumSupport.eColumnOrder.Asc,
                State = InstantMessage.Status.Sent,
                UserReceiverSearchCriteria = new UserModelSearchCriteria() { Oid = user.Oid}
            }, out messages, out int total);

            messages.RemoveAll(prop => IsUserBlocked(prop.Sender));

            return result.Status;
        }

        /// <summary>
        /// Runs in the background. It loads stored messages that are not Seen, Completed or Unsent
        /// and groups them by sender using InstantUser.Comparer. The server states are queried once
        /// per sender and written back with notify set, so Received and Seen changes raise their
        /// events.
        /// </summary>
        public void CheckMessagesStates()
        {
            Task.Run(() =>
            {
                if (dataManager.GetStoredAccesses(out var accesses) != InstantStatus.SUCCESS)
                    return;

                List<InstantMessage> pendingMessages = DB.GetAllWithChildren<InstantMessage>(prop => prop.State != InstantMessage.Status.Seen && prop.State != InstantMessage.Status.Completed && prop.State != InstantMessage.Status.Unsent, true);
                if (!pendingMessages.Any())
                    return;

                InstantUser.Comparer comparer = new InstantUser.Comparer();

                foreach (var userMessages in pendingMessages.GroupBy(prop => prop.Sender, comparer).ToDictionary(g => g.Key, g => g.ToList()))
                {
                    if (GetMessagesStates(userMessages.Key, userMessages.Value, out var messagesStates) == InstantStatus.SUCCESS)
                    {
                        foreach (var messageState in messagesStates)
                            UpdateMessageState(messageState.Oid, messageState.State, true);
                    }
                }
            });
        }

        /// <summary>
        /// The access and service are resolved through the provider of the given user, which for
        /// CheckMessagesStates is the message sender.
        /// </summary>
        public InstantStatus GetMessagesStates(InstantUser user, List<InstantMessage> messages, out List<InstantMessage.MessageState> messageStates)
        {
            messageStates = null;
            InstantStatus status;
            status = resolveAccess(user.Provider, out var currentAccess);
            if (status != InstantStatus.SUCCESS)
                return status;

            status = resolveService(currentAccess.Provider, currentAccess.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            return service.GetMessagesStates(messages, out messageStates).Status;
        }

        /// <summary>
        /// SUCCESS follows the batch call's status. Ids listed in failedMessagesOids are removed
        /// only from the local list msgs, which is not returned.
        /// </summary>
        public InstantStatus UpdateMessagesState(InstantUser user, InstantMessage.Status state, params InstantMessage[] messages)
        {
            InstantStatus status;
            List<InstantMessage> msgs = messages.ToList();
            status = resolveService(user.Provider, user.Token, out var service);
            if (status != InstantStatus.SUCCESS)
                return status;

            status = service.UpdateMessagesState(msgs, state, out var failedMessagesOids).Status;
            if (status != InstantStatus.SUCCESS)
                return status;

            msgs.RemoveAll(prop => failedMessagesOids.Contains(prop.Oid));

            return InstantStatus.SUCCESS;
        }

        public InstantStatus GetChatsFromRemote(ChatModelSearchCriteria searchModel, DradarixService service, out List<InstantChat> chats, out int total)
        {
            return service.GetChats(searchModel, out chats, out total).Status;
        }

        public InstantStatus SaveChatToRemote(InstantChat chat, DradarixService service)
        {
            return service.SaveChat(chat).Status;
        }
        #endregion

        public void SetCallingApplicationActive(bool isActive)
        {
            this.callingApplicationIsActive = isActive;
        }

        #region Utils
        /// <summary>
        /// A cached service for the provider is reused as it is. On a miss, a non-empty token is
        /// required to log in with AccessWithToken, and the service is cached only when that login
        /// succeeds.
        /// </summary>
        InstantStatus resolveService(InstantProvider provider, string accessToken, out DradarixService service)
        {
            service = services.FirstOrDefault(prop => prop.Provider.Equals(provider));
            if (service == null)
            {
                if (string.IsNullOrEmpty(accessToken))
                    return InstantStatus.INVALID_PARAMETER;

                service = new DradarixService(provider);
                InstantResult result = service.AccessWithToken(accessToken);
                if (result.Status != InstantStatus.SUCCESS)
                {
                    return result.Status;
                }
                services.Add(service);
            }
            return InstantStatus.SUCCESS;
        }

        /// <summary>
        /// A cache miss asks the data manager for the provider's user and caches it only on
        /// success. Any failure status is passed back to the caller.
        /// </summary>
        InstantStatus resolveAccess(InstantProvider provider, out InstantUser currentAccess)
        {
            InstantStatus status = InstantStatus.FAILED;

            currentAccess = accesses.Find(prop => prop.Provider.Equals(provider));
            if (currentAccess == null)
            {
                status = dataManager.GetUser(provider, out currentAccess);
                if (status != InstantStatus.SUCCESS)
                    return status;

                accesses.Add(currentAccess);
                return InstantStatus.SUCCESS;
            }
            return InstantStatus.SUCCESS;
        }

        public bool IsChatActive(InstantChat chat)
        {
            if (ActiveChat == null)
                return false;

            return chat.Equals(ActiveChat);
        }

        /// <summary>
        /// Copies the database file to savePath. File.Copy does not overwrite an existing target,
        /// and any exception, including that one, is discarded without being logged.
        /// </summary>
        public void BackupDatabase(string savePath)
        {
            try
            {
                databasePath = Path.Combine(storageFolder, dbFileName);
                File.Copy(databasePath, savePath);
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Message Queue operations
        /// <summary>
        /// Equal messages are not queued twice, so a retry of the head message keeps its place.
        /// </summary>
        void addMessageToQueue(InstantMessage message)
        {
            if (messageQueue.Find(prop => prop.Equals(message)) != null)
                return;

            messageQueue.Add(message);
        }

        /// <summary>
        /// Only called after the head message has been sent successfully.
        /// </summary>
        void popQueue()
        {
            if (!messageQueue.Any())
                return;

            messageQueue.RemoveAt(0);
        }

        /// <summary>
        /// Sends the new head message with its own Chat, so each queued message must carry its
        /// chat.
        /// </summary>
        void processQueue()
        {
            if (!messageQueue.Any())
                return;

            InstantMessage next = messageQueue.First();
            SendMessage(next, next.Chat);
        }

        /// <summary>
        /// After addMessageToQueue the queue holds at least this message, so the result depends on
        /// whether it is the head.
        /// </summary>
        bool checkMessageQueue(InstantMessage message)
        {
            if (!messageQueue.Any())
                return true;

            return message.Equals(messageQueue.First());
        }
        #endregion

        #region User blocking
        /// <summary>
        /// The row is written with InsertOrReplace. UnblockUser and IsUserBlocked look it up by the
        /// user's Oid.
        /// </summary>
        public InstantStatus BlockUser(InstantUser cUser)
        {
            try
            {
                BlockedUser cBlockedUser = new BlockedUser(cUser);
                DB.InsertOrReplace(cBlockedUser);
                return InstantStatus.SUCCESS;
            }
            catch (Exception e)
            {
                writeLog(e);
                return InstantStatus.FAILED;
            }
        }

        public InstantStatus UnblockUser(InstantUser cUser)
        {
            try
            {
                DB.Delete<BlockedUser>(cUser.Oid);
                return InstantStatus.SUCCESS;
            }
            catch (Exception e)
            {
                writeLog(e);
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// sqlite-net's Get throws when no row matches. A user who is not blocked therefore reaches
        /// the catch, which writes a log entry and returns false.
        /// </summary>
        public bool IsUserBlocked(InstantUser cUser)
        {
            try
            {
                return DB.Get<BlockedUser>(cUser.Oid) != null;
            }
            catch (Exception e)
            {
                writeLog(e);
                return false;
            }
        }
        #endregion
    }
}
