/*
 * Two users, "ann" and "bob", chat through a mosquitto broker process started on a free port and
 * an InstantServer that holds their accounts. Join builds each user's service, MQTT connection and
 * chat manager over a private storage folder. Each test sends through one manager and watches the
 * other manager's events, which complete TaskCompletionSources that Wait blocks on for up to 10 s.
 * The constructor must be done before any Join: the broker accepts connections, bob is saved and
 * the server knows the broker address. Dispose then kills the broker, disposes the server and
 * deletes the storage folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using InstantCore;
using InstantCore.Managers;
using InstantCore.Social;
using InstantCore.Social.Models;
using Newtonsoft.Json.Linq;
using Servers;
using Xunit;

namespace Program.Tests.InstantCore
{
    /// <summary>Two users chatting through a mosquitto started here and the Instant stand-in server.</summary>
    public class ChatTests : IDisposable
    {
        /// <summary>
        /// Everything one user needs, as built by Join: the signed-in user, its service, its MQTT
        /// connection and chat manager, and the gallery folder where downloaded media land.
        /// </summary>
        public class Side
        {
            public InstantUser User;
            public DradarixService Service;
            public MQTTManager Mqtt;
            public InstantChatManager Chat;
            public string Gallery;
        }

        /// <summary>
        /// A unique folder per instance, and xunit builds one instance per test, so the stores of
        /// different tests never share files.
        /// </summary>
        readonly string folder = Path.Combine(Path.GetTempPath(), "chat-" + Guid.NewGuid().ToString("N"));
        readonly Process broker;
        /// <summary>
        /// The port also goes into each MQTT client id (name + "-" + port), so clients of different
        /// tests get different ids.
        /// </summary>
        readonly int brokerPort = HttpStandIn.FreePort();
        readonly InstantServer server = InstantServer.Start("ann", "pw");

        public ChatTests()
        {
            // The library and the stand-in wait synchronously on async calls (REST, MQTT acks), and
            // earlier chat managers keep their reconnect timers: Mono adds pool threads slowly, so
            // without room a received message can wait longer than the test does.
            System.Threading.ThreadPool.SetMinThreads(32, 32);
            // Every incoming text goes to the translation service for its language: the shared stand-in
            // points it (and the other outside hosts) at itself before any message flows.
            _ = InstantTestSupport.Server;
            // Uses /usr/sbin/mosquitto when it exists and otherwise relies on the PATH. The port
            // is passed as "-p <port>".
            broker = Process.Start(new ProcessStartInfo(File.Exists("/usr/sbin/mosquitto") ? "/usr/sbin/mosquitto" : "mosquitto", "-p " + brokerPort) { UseShellExecute = false, RedirectStandardError = true });
            // Redirected stderr is drained asynchronously into an empty handler, so a full pipe
            // can't block the broker.
            broker.ErrorDataReceived += (s, e) => { };
            broker.BeginErrorReadLine();
            // Polls up to 50 times, 100 ms apart (about 5 s), until a TCP connect succeeds. If
            // none does, the loop just ends and the first MQTT Connect assertion reports the
            // failure.
            for (int i = 0; i < 50; i++)
            {
                try { using (new TcpClient("127.0.0.1", brokerPort)) break; }
                catch (SocketException) { System.Threading.Thread.Sleep(100); }
            }
            // bob gets the same password "pw" that Join uses for every user.
            server.Save("Users", new JObject { ["Username"] = "bob", ["Password"] = "pw", ["Nickname"] = "bob" });
            server.Broker = "127.0.0.1:" + brokerPort;
        }

        public void Dispose()
        {
            // WaitForExit makes sure the broker has ended before the server is disposed and its
            // folder removed.
            broker.Kill();
            broker.WaitForExit();
            server.Dispose();
            // An IOException while deleting is swallowed, so a file still held open doesn't fail
            // an otherwise passing test.
            try { Directory.Delete(folder, true); } catch (IOException) { }
        }

        /// <summary>Signs the user in, opens its chat store and, when asked, connects to the broker on its own topics.</summary>
        async Task<Side> Join(string name, bool connect = true)
        {
            // The provider named "local" points at this test's server, so sign-in and remote saves
            // go to it.
            var side = new Side { Service = new DradarixService(new InstantProvider("local", server.BaseUrl)) };
            // AccessWithCredentials fills side.User through the out argument, and every later step
            // uses that user.
            Assert.Equal(InstantStatus.SUCCESS, side.Service.AccessWithCredentials(name, "pw", out side.User).Status);
            var data = new MemoryAppData();
            data.AddAccess(side.User);
            // The client id is, for example, "ann-40123" for port 40123, so both users can connect
            // to the broker at once.
            side.Mqtt = new MQTTManager(name + "-" + brokerPort) { BrokerHost = "127.0.0.1", BrokerPort = brokerPort, PingHost = server.BaseUrl };
            string storage = Path.Combine(folder, name);
            side.Gallery = Path.Combine(storage, "gallery");
            Directory.CreateDirectory(side.Gallery);
            // Each user's chat store and gallery live under folder/<name>, so ann and bob keep
            // separate message rows.
            side.Chat = new InstantChatManager(side.Mqtt, data, storage, side.Gallery);
            // Passing connect: false leaves a user offline, so a test can send to them first and
            // call Connect later.
            if (connect)
                await Connect(side);
            return side;
        }

        static async Task Connect(Side side)
        {
            // The connection must exist before the two subscriptions, own channel first and then
            // the status topic.
            Assert.Equal(InstantStatus.SUCCESS, await side.Mqtt.Connect());
            Assert.Equal(InstantStatus.SUCCESS, await side.Chat.JoinUserOwnChannel(side.User));
            Assert.Equal(InstantStatus.SUCCESS, await side.Chat.JoinUserStatusTopic(side.User));
        }

        static InstantMessage Send(Side from, InstantChat chat, string text)
        {
            // The message is added to the sender's chat before SendMessage, which gives the sender
            // a local row too. Callers read the returned object's Oid afterwards.
            var message = InstantMessage.CreateNewToSend(from.User, text, chat);
            from.Chat.AddMessageToChat(message, chat);
            Assert.Equal(InstantStatus.SUCCESS, from.Chat.SendMessage(message, chat));
            return message;
        }

        static T Wait<T>(TaskCompletionSource<T> source)
        {
            // Task.Wait returns false after 10 s, which fails the assertion with that text. Result
            // is read only after the task has completed.
            Assert.True(source.Task.Wait(10000), "no event within 10 s");
            return source.Task.Result;
        }

        [Fact]
        public async Task MessageGoesThroughTheBrokerAndIsStoredByTheReceiver()
        {
            var ann = await Join("ann");
            var bob = await Join("bob");
            var received = new TaskCompletionSource<InstantMessage>();
            // TrySetResult rather than SetResult, so a second event can't throw on a source that
            // is already completed.
            bob.Chat.MessageReceived += (s, m) => received.TrySetResult(m);
            var online = new TaskCompletionSource<UserStatusChangedEventArgs>();
            ann.Chat.UserStatusChanged += (s, e) => online.TrySetResult(e);

            var chat = ann.Chat.GetChat(bob.User);
            // bob joins the chat from his side before ann sends, so the message reaches him over
            // the broker.
            Assert.Equal(InstantStatus.SUCCESS, await bob.Chat.JoinChat(bob.Chat.GetChat(ann.User)));
            // The embedded quotes check that the text survives the round trip unchanged.
            var sent = Send(ann, chat, "say \"hello\"");

            var message = Wait(received);
            Assert.Equal("say \"hello\"", message.Message);
            Assert.True(sent.Oid > 0);
            // bob's GetChat(ann.User) must name the same chat that ann's GetChat(bob.User) does,
            // and it holds exactly one row: ann's message with her Oid, typed Incoming and
            // addressed to bob.
            var stored = bob.Chat.GetChat(ann.User);
            Assert.Equal(chat.Identifier, stored.Identifier);
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.GetChatMessages(stored));
            var row = Assert.Single(stored.Messages);
            Assert.Equal(sent.Oid, row.Oid);
            Assert.Equal(InstantMessage.Typology.Incoming, row.Type);
            Assert.Equal(bob.User.Oid, row.UserReceiverOid);

            // A status request published (QoS 2) to bob is answered on bob's status topic.
            Assert.Equal(InstantStatus.SUCCESS, await ann.Chat.JoinUserStatusTopic(bob.User));
            // bob is connected and subscribed to his status topic, so the request is answered and
            // ann's UserStatusChanged reports him Online.
            Assert.Equal(InstantStatus.SUCCESS, await ann.Chat.CheckStatus(bob.User));
            var status = Wait(online);
            Assert.Equal(UserStatus.Online, status.Status);
            Assert.Equal(bob.User.Oid, status.User.Oid);

            // A group message for a chat not stored here finds no chat instead of throwing.
            Assert.Null(bob.Chat.GetChat(new InstantMessage { RecipientType = InstantMessage.RecipientTypology.Group, ChatOid = 999 }));

            // A deliberate disconnect is not undone by the reconnect on disconnection.
            new MQTTManager("idle").ClearTopics();
            // The topics were cleared just before, so the disconnect starts from no subscriptions.
            ann.Mqtt.Disconnect();
            // Waits up to 5 s for the disconnect. The 1.5 s sleep that follows leaves room for a
            // reconnect, which must not happen.
            Assert.True(System.Threading.SpinWait.SpinUntil(() => !ann.Mqtt.IsConnected, 5000));
            System.Threading.Thread.Sleep(1500);
            Assert.False(ann.Mqtt.IsConnected);
        }

        [Fact]
        public async Task ChatsAreSavedRemotelyAndLocally_BlockedSendersAreDropped()
        {
            // Neither user connects, so everything here goes through the service and the local
            // stores only.
            var ann = await Join("ann", false);
            var bob = await Join("bob", false);
            var chat = ann.Chat.GetChat(bob.User);
            // ann saves the chat remotely, and bob's search by his own Oid finds exactly that
            // chat, with a total of 1.
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.SaveChatToRemote(chat, ann.Service));
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.GetChatsFromRemote(new ChatModelSearchCriteria { UserOid = bob.User.Oid }, bob.Service, out var chats, out int total));
            Assert.Equal(chat.Identifier, Assert.Single(chats).Identifier);
            Assert.Equal(1, total);

            // With no broker connection, SendMessage still succeeds here, and both messages are
            // stored locally with an Oid and the Sent state.
            Send(ann, chat, "first");
            Send(ann, chat, "second");
            // The manager's log is the failure message, so a failed read shows what went wrong.
            Assert.True(InstantStatus.SUCCESS == ann.Chat.GetLocallyStoredChats(out var stored), ann.Chat.ReadLog());
            var local = Assert.Single(stored);
            Assert.Equal(chat.Identifier, local.Identifier);
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.GetChatMessages(local));
            // Rows are sorted by Entry before comparing, so storage order doesn't matter.
            Assert.Equal(new[] { "first", "second" }, local.Messages.OrderBy(m => m.Entry).Select(m => m.Message));
            Assert.True(local.Messages.All(m => m.Oid > 0 && m.State == InstantMessage.Status.Sent));
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.GetChatLastMessage(local, out var last));
            Assert.Equal("second", last.Message);

            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.BlockUser(ann.User));
            Assert.True(bob.Chat.IsUserBlocked(ann.User));
            // While ann is blocked, her pending messages are withheld from bob. The status is not
            // checked, only that the list is empty.
            bob.Chat.GetUnreceivedMessages(bob.User, out var messages);
            Assert.Empty(messages);
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.UnblockUser(ann.User));
            // After unblocking, the same query returns both messages in the order they were sent.
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.GetUnreceivedMessages(bob.User, out messages));
            Assert.Equal(new[] { "first", "second" }, messages.Select(m => m.Message));

            // A message the service refuses to save is reported as not sent.
            Assert.Equal(InstantStatus.SUCCESS, ann.Service.Logout().Status);
            var refused = InstantMessage.CreateNewToSend(ann.User, "third", chat);
            ann.Chat.AddMessageToChat(refused, chat);
            Assert.Equal(InstantStatus.FAILED, ann.Chat.SendMessage(refused, chat));
        }

        [Fact]
        public async Task PendingMessagesAreFetchedOnConnect_TheSenderAppliesTheReceivedState()
        {
            var ann = await Join("ann");
            var delivered = new TaskCompletionSource<InstantMessage>();
            // MessageBeenReceived fires on ann's side when bob's client reports the message as
            // received.
            ann.Chat.MessageBeenReceived += (s, m) => delivered.TrySetResult(m);
            var bob = await Join("bob", false);
            var chat = ann.Chat.GetChat(bob.User);
            var sent = Send(ann, chat, "while you were out");

            // bob connects later: the connect fetches the message, stores it and marks it received.
            await Connect(bob);
            // The receipt carries the same Oid that ann's send was given.
            Assert.Equal(sent.Oid, Wait(delivered).Oid);
            // ann's own copy has moved from Sent to Received.
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.GetChatLastMessage(chat, out var local));
            Assert.Equal(InstantMessage.Status.Received, local.State);
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.GetChatLastMessage(bob.Chat.GetChat(ann.User), out var copy));
            Assert.Equal("while you were out", copy.Message);

            // bob marks his copy Seen, and ann, asking the service for states, gets Seen for her
            // message.
            Assert.Equal(InstantStatus.SUCCESS, bob.Chat.UpdateMessagesState(bob.User, InstantMessage.Status.Seen, copy));
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.GetMessagesStates(ann.User, new List<InstantMessage> { local }, out var states));
            Assert.Equal(InstantMessage.Status.Seen, Assert.Single(states).State);
        }

        [Fact]
        public async Task MediaMessageIsUploadedAndDownloadedToTheGallery()
        {
            var ann = await Join("ann");
            var bob = await Join("bob");
            var downloaded = new TaskCompletionSource<MediaMessageDownloadedEventArgs>();
            bob.Chat.MessageMediaDownloaded += (s, e) => downloaded.TrySetResult(e);
            Assert.Equal(InstantStatus.SUCCESS, await bob.Chat.JoinChat(bob.Chat.GetChat(ann.User)));
            var chat = ann.Chat.GetChat(bob.User);
            // A small byte array serves as the picture. The downloaded file must match it byte for
            // byte.
            byte[] picture = { 0xFF, 0xD8, 0xFF, 0xE0, 0, 0x10, (byte)'J', (byte)'F', (byte)'I', (byte)'F', 0, 1, 2, 3 };
            var message = InstantMessage.CreateMediaMessage(ann.User, chat, new InstantMedia { FileName = "pic.jpg", Type = MediaType.Image, Data = picture }, "look");
            ann.Chat.AddMessageToChat(message, chat);

            // The message is passed by ref, so SendMediaMessage may replace ann's variable.
            Assert.Equal(InstantStatus.SUCCESS, ann.Chat.SendMediaMessage(ref message, chat));
            var result = Wait(downloaded);
            Assert.Equal(InstantStatus.SUCCESS, result.Status);
            // The download is written into bob's gallery under the media's FileName.
            Assert.Equal(picture, File.ReadAllBytes(Path.Combine(bob.Gallery, "pic.jpg")));
        }

        [Fact]
        public async Task IncomingTextIsTranslatedIntoTheCurrentLanguage()
        {
            // The translation server is shared by all tests, so only log entries past the current
            // count belong to this test.
            var translation = InstantTestSupport.Server;
            int before = translation.Log.Count;
            var ann = await Join("ann");
            var bob = await Join("bob");
            var received = new TaskCompletionSource<InstantMessage>();
            bob.Chat.MessageReceived += (s, m) => received.TrySetResult(m);
            Assert.Equal(InstantStatus.SUCCESS, await bob.Chat.JoinChat(bob.Chat.GetChat(ann.User)));
            // CurrentLanguageCode is static, so it is reset in finally to keep other tests from
            // translating.
            InstantChatManager.CurrentLanguageCode = "it";
            try
            {
                Send(ann, ann.Chat.GetChat(bob.User), "the table is ready");
                // The translation answers with the original text, so the message arrives
                // unchanged.
                Assert.Equal("the table is ready", Wait(received).Message);
            }
            finally
            {
                InstantChatManager.CurrentLanguageCode = null;
            }
            List<string> calls;
            // The copy is taken while holding the lock on the Log list.
            lock (translation.Log)
                calls = translation.Log.Skip(before).ToList();
            // Query values come form-encoded, for example "q=the+table+is+ready".
            // UnescapeDataString leaves '+' alone, so it is replaced by a space first to give
            // "q=the table is ready".
            Assert.Contains(calls, c => c.StartsWith("GET /translate/v2/detect") && Uri.UnescapeDataString(c.Replace('+', ' ')).Contains("q=the table is ready"));
            Assert.Contains(calls, c => c.StartsWith("POST /translate/v2?"));
        }
    }
}
