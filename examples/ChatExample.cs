/*
 * Runs a two-user chat round trip against a service and a message broker. Open signs each user in
 * and gives it an in-memory key/value store, an MQTT client and a chat manager under a per-run
 * temp folder, then subscribes it to its own topic. Run then has the receiver join its chat with
 * the sender, sends one message, and waits for the MessageReceived event before reading back the
 * receiver's stored chat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using InstantCore;
using InstantCore.Managers;
using InstantCore.Social;

namespace Examples
{
    /// <summary>
    /// Examples.exe chat &lt;baseUrl&gt; &lt;brokerHost:port&gt; [user password]: signs two users in (the given one,
    /// demo/demo by default, and "chatpeer", made when missing), sends a message from the first to the
    /// second through the service and the broker, and prints what the receiver stored.
    /// </summary>
    public static class ChatExample
    {
        /// <summary>The platform key/value store the app hands in, kept in memory.</summary>
        class MemoryData : InstantAppDataManager
        {
            /// <summary>
            /// Every value is stored as its string form, and the typed reads parse it back.
            /// </summary>
            readonly Dictionary<string, string> values = new Dictionary<string, string>();
            public override void SetString(string key, string value) => values[key] = value;
            public override void SetInt(string key, int value) => values[key] = value.ToString();
            public override void SetBool(string key, bool value) => values[key] = value.ToString();
            public override string GetString(string key) => values.TryGetValue(key, out var value) ? value : null;
            /// <summary>
            /// A missing or unparsable key reads as 0.
            /// </summary>
            public override int GetInt(string key) => int.TryParse(GetString(key), out int value) ? value : 0;
            /// <summary>
            /// True only when the stored text equals true.ToString(), which is exactly what SetBool
            /// writes.
            /// </summary>
            public override bool GetBool(string key) => GetString(key) == true.ToString();
            /// <summary>
            /// Nothing to flush: the values live only in this dictionary.
            /// </summary>
            public override void Save() { }
            public override void Unset(string key) => values.Remove(key);
        }

        public static int Run(string[] args)
        {
            // The broker argument must be host:port with exactly one colon, because Open splits it
            // and parses the second part as the port.
            if (args.Length < 2 || args[1].Split(':').Length != 2)
            {
                Console.Error.WriteLine("usage: Examples.exe chat <baseUrl> <brokerHost:port> [user password]");
                return 2;
            }
            var provider = new InstantProvider("local", args[0].TrimEnd('/') + "/");
            // Every incoming text goes to the translation service for its language: the stand-in's.
            InstantTranslator.ServiceUrl = provider.Url + "translate/";
            // A fresh folder for each run, its name ending in 8 hex digits from a new GUID.
            string folder = Path.Combine(Path.GetTempPath(), "chat-example-" + Guid.NewGuid().ToString("N").Substring(0, 8));
            var peerService = new DradarixService(provider);
            var peer = new InstantUser();
            // The status is printed but not checked, so the run goes on whatever it is.
            var made = peerService.SaveLightUser("chatpeer", "chatpeer", null, "chatpeer", ref peer);
            Console.WriteLine("Peer account chatpeer: " + made.Status);

            // The given user and password are used only when both are supplied; with just a user
            // name, demo/demo still applies.
            var sender = Open(provider, args.Length > 3 ? args[2] : "demo", args.Length > 3 ? args[3] : "demo", args[1], folder);
            var receiver = Open(provider, "chatpeer", "chatpeer", args[1], folder);
            if (sender == null || receiver == null)
                return 1;
            var received = new TaskCompletionSource<InstantMessage>();
            // The handler is attached before the join and the send so an early delivery is not
            // missed; TrySetResult ignores any messages after the first.
            receiver.Item2.MessageReceived += (s, m) => received.TrySetResult(m);
            var chat = sender.Item2.GetChat(receiver.Item1);
            Console.WriteLine("Receiver joins chat " + chat.Identifier + ": " + receiver.Item2.JoinChat(receiver.Item2.GetChat(sender.Item1)).Result);

            var message = InstantMessage.CreateNewToSend(sender.Item1, "Hello from " + sender.Item1.Username, chat);
            sender.Item2.AddMessageToChat(message, chat);
            Console.WriteLine("Send: " + sender.Item2.SendMessage(message, chat) + " (message oid " + message.Oid + ")");
            // Blocks for up to 10000 ms waiting for the first message.
            if (!received.Task.Wait(10000))
            {
                Console.WriteLine("Nothing received within 10 s");
                return 1;
            }
            // The chat is fetched again and its messages loaded from the receiver's store, so the
            // output shows what was kept, not the object that was sent.
            var stored = receiver.Item2.GetChat(sender.Item1);
            receiver.Item2.GetChatMessages(stored);
            Console.WriteLine("Receiver's chat.db3, chat " + stored.Oid + " \"" + stored.Name + "\":");
            foreach (var row in stored.Messages)
                Console.WriteLine("  " + row.Oid + " " + row.Type + " " + row.State + " from " + row.Sender?.Username + ": " + row.Message);
            Directory.Delete(folder, true);
            // Success means the receiver's chat holds at least one message.
            return stored.Messages.Count > 0 ? 0 : 1;
        }

        /// <summary>Signs the user in and connects its chat manager to the broker, on its own topics.</summary>
        static Tuple<InstantUser, InstantChatManager> Open(InstantProvider provider, string name, string password, string broker, string folder)
        {
            var access = new DradarixService(provider).AccessWithCredentials(name, password, out var user);
            Console.WriteLine("Sign-in " + name + ": " + access.Status + (user != null ? " (oid " + user.Oid + ")" : ""));
            if (user == null)
                return null;
            var data = new MemoryData();
            data.AddAccess(user);
            // A short GUID suffix keeps the two clients' ids distinct even when names repeat.
            var mqtt = new MQTTManager(name + "-" + Guid.NewGuid().ToString("N").Substring(0, 6))
            {
                BrokerHost = broker.Split(':')[0],
                BrokerPort = int.Parse(broker.Split(':')[1]),
                PingHost = provider.Url
            };
            string storage = Path.Combine(folder, name);
            Directory.CreateDirectory(Path.Combine(storage, "gallery"));
            var chats = new InstantChatManager(mqtt, data, storage, Path.Combine(storage, "gallery"));
            // The string parts are evaluated left to right, so Connect finishes before
            // JoinUserOwnChannel subscribes to the user's topic.
            Console.WriteLine("Connect " + name + " to " + broker + ": " + mqtt.Connect().Result + ", own topic " + user.GetMessagingTopic() + ": " + chats.JoinUserOwnChannel(user).Result);
            return Tuple.Create(user, chats);
        }
    }
}
