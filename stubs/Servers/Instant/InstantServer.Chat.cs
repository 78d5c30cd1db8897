// Stand-in for the chat routes of the Dradarix/Instant REST service (MPChatWeb/Chat, MPChatWeb/Message;
// chat media use the Media/Upload and media/ routes of InstantServer.Menus.cs). Chats and messages live
// in the in-memory store; a saved message is forwarded through the MQTT broker (mosquitto) to its
// topic, and a state change (received/seen) to the sender's own topic, as the service's real-time
// feed does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Options;
using MQTTnet.Protocol;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Servers
{
    public partial class InstantServer
    {
        const int MESSAGE_SENT = 1;

        /// <summary>The broker messages are forwarded to, host:port.</summary>
        public string Broker { get; set; } = "127.0.0.1:1883";

        IMqttClient m_cFeed;

        partial void MapChat()
        {
            Map("MPChatWeb/Chat/SaveChat", r =>
            {
                Need(r);
                var cChat = (JObject)r.Parse();
                var cOld = Rows("Chats").FirstOrDefault(c => (string)c["Identifier"] == (string)cChat["Identifier"]);
                cChat["Oid"] = cOld != null ? cOld["Oid"] : 0;
                return Reply(SUCCESS, "Chat", Save("Chats", cChat));
            });
            Map("MPChatWeb/Chat/GetChats", r =>
            {
                Need(r);
                var cModel = r.Parse()?["model"] ?? new JObject();
                int nOid = (int?)cModel["Oid"] ?? 0, nUser = (int?)cModel["UserOid"] ?? 0, nTake = (int?)cModel["Take"] ?? 0;
                var cChats = Rows("Chats").Where(c => (nOid == 0 || (int)c["Oid"] == nOid)
                    && (string.IsNullOrEmpty((string)cModel["Identifier"]) || (string)c["Identifier"] == (string)cModel["Identifier"])
                    && (nUser == 0 || (c["Participants"] as JArray)?.Any(u => (int)u["Oid"] == nUser) == true)).ToList();
                var cPage = cChats.Skip((int?)cModel["From"] ?? 0).Take(nTake > 0 ? nTake : int.MaxValue);
                return cChats.Count == 0 ? Reply(NO_ITEM_FIND) : Reply(SUCCESS, "Chats", cPage, "Total", cChats.Count);
            });
            Map("MPChatWeb/Message/SaveMessage", r =>
            {
                Need(r);
                var cMessage = (JObject)r.Parse();
                cMessage["Oid"] = 0;
                cMessage["State"] = MESSAGE_SENT;
                if (cMessage["Media"] is JObject cMedia && ((int?)cMedia["Oid"] ?? 0) <= 0)
                    cMedia["Oid"] = ++m_nLastOid;
                Save("Messages", cMessage);
                Forward((string)cMessage["Topic"], cMessage);
                return Reply(SUCCESS, "Message", Out(cMessage));
            });
            Map("MPChatWeb/Message/GetMessages", r =>
            {
                Need(r);
                var cModel = r.Parse()?["model"] ?? new JObject();
                var cMessages = Rows("Messages").Where(m => Matches(m, cModel)).OrderBy(m => (DateTime)m["Entry"]).ToList();
                if ((int?)cModel["OrderWay"] == 1)
                    cMessages.Reverse();
                return cMessages.Count == 0 ? Reply(NO_ITEM_FIND) : Reply(SUCCESS, "ChatMessages", cMessages.Select(Out), "Total", cMessages.Count);
            });
            Map("MPChatWeb/Message/ChangeMessageState", r =>
            {
                Need(r);
                ChangeState(Must("Messages", r.Int("nOid")), r.Int("eState"));
                return Reply(SUCCESS);
            });
            Map("MPChatWeb/Message/ChangeMessagesState", r =>
            {
                Need(r);
                var cFailed = new List<int>();
                foreach (int nOid in r.Parse()["MessageOids"])
                    if (Get("Messages", nOid) is JObject cMessage)
                        ChangeState(cMessage, (int)r.Parse()["State"]);
                    else
                        cFailed.Add(nOid);
                return Reply(cFailed.Any() ? FAILED : SUCCESS, "FailedMessagesOids", cFailed);
            });
            Map("MPChatWeb/Message/GetMessagesStates", r =>
            {
                Need(r);
                var cStates = r.Parse()["MessageOids"].Select(o => Get("Messages", (int)o)).Where(m => m != null)
                    .Select(m => new JObject { ["Oid"] = m["Oid"], ["State"] = m["State"] });
                return Reply(SUCCESS, "ChatMessagesStates", cStates);
            });
        }

        static bool Matches(JObject cMessage, JToken cModel)
        {
            var cChat = cModel["ChatSearchCriteria"] as JObject;
            int? nSender = (int?)(cModel["UserSenderSearchCriteria"] as JObject)?["Oid"], nReceiver = (int?)(cModel["UserReceiverSearchCriteria"] as JObject)?["Oid"];
            return ((int?)cModel["Oid"] == null || (int)cMessage["Oid"] == (int)cModel["Oid"])
                && (int)cMessage["State"] == ((int?)cModel["State"] ?? 0)
                && ((int?)cModel["Type"] == null || (int)cMessage["Type"] == (int)cModel["Type"])
                && (string.IsNullOrEmpty((string)cModel["Identifier"]) || (string)cMessage["Topic"] == (string)cModel["Identifier"])
                && (nSender == null || (int?)(cMessage["Sender"] as JObject)?["Oid"] == nSender)
                && (nReceiver == null || (int?)(cMessage["Receiver"] as JObject)?["Oid"] == nReceiver)
                && (cChat == null || string.IsNullOrEmpty((string)cChat["Identifier"]) || (string)cMessage["Topic"] == (string)cChat["Identifier"]);
        }

        /// <summary>The message as the service sends it: its media also as the first of Attachments.</summary>
        static JObject Out(JObject cMessage)
        {
            var cOut = (JObject)cMessage.DeepClone();
            if (cOut["Media"] is JObject cMedia)
            {
                cMedia["MediaType"] = cMedia["Type"];
                cOut["Attachments"] = new JArray(cMedia.DeepClone());
            }
            return cOut;
        }

        /// <summary>Stores the new state and tells the sender on its own topic (U_provider_oid).</summary>
        void ChangeState(JObject cMessage, int nState)
        {
            cMessage["State"] = nState;
            var cSender = cMessage["Sender"];
            if (cSender?["Provider"]?["Identifier"] != null)
                Forward("U_" + cSender["Provider"]["Identifier"] + "_" + cSender["Oid"], cMessage);
        }

        /// <summary>Publishes the message on the topic, wrapped as the client's MQTT envelope (UTF-16 JSON).
        /// Saving does not depend on the feed: with the broker away the message waits for GetMessages.</summary>
        void Forward(string csTopic, JObject cMessage)
        {
            if (string.IsNullOrEmpty(csTopic))
                return;
            try
            {
                if (m_cFeed == null || !m_cFeed.IsConnected)
                {
                    m_cFeed = new MqttFactory().CreateMqttClient();
                    string[] aBroker = Broker.Split(':');
                    m_cFeed.ConnectAsync(new MqttClientOptionsBuilder().WithClientId("instant-" + Guid.NewGuid().ToString("N").Substring(0, 8))
                        .WithTcpServer(aBroker[0], int.Parse(aBroker[1])).Build()).Wait();
                }
                var cEnvelope = new JObject { ["Id"] = Guid.NewGuid().ToString("N"), ["ClientId"] = "instant", ["Topic"] = csTopic, ["Payload"] = Out(cMessage).ToString(Formatting.None) };
                m_cFeed.PublishAsync(new MqttApplicationMessageBuilder().WithTopic(csTopic).WithPayload(Encoding.Unicode.GetBytes(cEnvelope.ToString(Formatting.None)))
                    .WithQualityOfServiceLevel(MqttQualityOfServiceLevel.AtLeastOnce).Build()).Wait();
            }
            catch (Exception cException)
            {
                Console.Error.WriteLine("Instant feed: " + csTopic + " not published: " + cException.GetBaseException().Message);
            }
        }
    }
}
