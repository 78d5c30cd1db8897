/*
 * Wraps one MQTTnet client for a single broker: port 1883 by default, connected lazily, a clean
 * session each time and QoS 2 publishing. Before any connect attempt it checks that the network is
 * up and a ping succeeds. If that fails, Connect starts a 3-second timer that keeps calling
 * Connect, while a broker drop leads clientDisconnected to retry until a deliberate Disconnect
 * sets the flag that stops it. Topics passed to Subscribe are remembered and sent again after
 * every connection, because a clean session leaves the broker holding none. Messages travel as
 * JSON encoded in UTF-16 in both directions.
 */
using MQTTnet;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Subscribing;
using MQTTnet.Packets;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using System.Threading.Tasks;
using System.Timers;

namespace InstantCore.Managers
{

    public class MQTTManager
    {
        /// <summary>
        /// Stays null until the first Connect creates it; the same client and options are then
        /// reused on every reconnect.
        /// </summary>
        public IMqttClient Client;
        private IMqttClientOptions clientOptions;

        /// <summary>
        /// Becomes true after the first successful ConnectAsync and false again if Connect throws.
        /// Subscribe and Publish refuse to act while it is false.
        /// </summary>
        public bool IsInitialized;
        public bool IsConnected { get => Client == null ? false : Client.IsConnected; }
        public string BrokerHost;
        public int BrokerPort;
        public string ClientId;
        /// <summary>
        /// Address the network check pings; null pings the broker host's web server.
        /// </summary>
        public string PingHost;

        /// <summary>
        /// Filters kept across reconnects and deduplicated by topic string; null until the first
        /// non-empty Subscribe.
        /// </summary>
        private List<TopicFilter> topics;
        private Timer reconnectTimer;
        // Set by Disconnect, cleared by Connect: a deliberate disconnect is not reconnected.
        private bool disconnecting;

        public event EventHandler<MQTTConnectionChangedEventArgs> ConnectionChanged;
        public event EventHandler<MqttApplicationMessageReceivedEventArgs> MessageReceived;
        public event EventHandler ClientInitialized;

        /// <summary>
        /// Leaves ClientId null, so the first Connect assigns a random 12-character id.
        /// </summary>
        public MQTTManager()
        {
            // Imposto di default l'host del broker.
            InitHost("mapservice.example");
            initReconnectTimer();
        }

        public MQTTManager(string clientId)
        {
            // Imposto di default l'host del broker.
            InitHost("mapservice.example");
            initReconnectTimer();
            ClientId = clientId;
        }

        /// <summary>
        /// Sets the flag before disconnecting so that the disconnected handler, which fires during
        /// DisconnectAsync, skips its reconnect. Any error is swallowed, including the one thrown
        /// when Connect has never created a client.
        /// </summary>
        public async void Disconnect()
        {
            try
            {
                disconnecting = true;
                stopReconnectTimer();
                await Client.DisconnectAsync();
            }
            catch { }
        }

        private void initReconnectTimer()
        {
            // AutoReset is true by default, so once started this fires every 3 seconds until
            // Disconnect stops it. Each tick calls Connect, which returns at once when already
            // connected.
            reconnectTimer = new Timer(3000);
            reconnectTimer.Elapsed += ReconnectTimer_Elapsed;
        }

        private void startReconnectTimer()
        {
            // Stopping before starting restarts the 3-second wait from now.
            if (reconnectTimer.Enabled)
                reconnectTimer.Stop();
            reconnectTimer.Start();
        }

        private void stopReconnectTimer()
        {
            reconnectTimer.Stop();
        }

        private void ReconnectTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // The returned status is discarded; a failed network check inside Connect just
            // restarts the timer.
            Connect();
        }

        public async Task<InstantStatus> Connect()
        {
            // The id has to exist before the options below are built, because it is fixed in them
            // from then on.
            if (string.IsNullOrEmpty(ClientId))
                ClientId = GetUniqueID();
            disconnecting = false;
            var connectionResult = checkNetConnection();
            if (connectionResult != InstantStatus.SUCCESS)
            {
                startReconnectTimer();
                return InstantStatus.CANCELED;
            }

            try
            {
                // Options are built only here, so later changes to BrokerHost, BrokerPort or
                // ClientId take effect only if Client is null again.
                if (Client == null)
                {
                    MqttFactory factory = new MqttFactory();
                    Client = factory.CreateMqttClient();
                    Client.UseApplicationMessageReceivedHandler(messageReceived);
                    Client.UseDisconnectedHandler(clientDisconnected);
                    Client.UseConnectedHandler(clientConnected);
                    clientOptions = new MqttClientOptionsBuilder()
                        .WithClientId(ClientId)
                        .WithTcpServer(BrokerHost, BrokerPort)
                        .WithCleanSession(true)
                        .Build();
                }
                if (Client.IsConnected) return InstantStatus.SUCCESS;
                // ClientInitialized fires only on the transition to initialized, so once on the
                // first connect and again only after an exception has reset the flag.
                if ((await Client.ConnectAsync(clientOptions)).ResultCode == MqttClientConnectResultCode.Success && !IsInitialized)
                {
                    IsInitialized = true;
                    ClientInitialized?.Invoke(null, null);
                }
                return Client.IsConnected ? InstantStatus.SUCCESS : InstantStatus.FAILED;
            }
            catch (Exception ex)
            {
                IsInitialized = false;
                return InstantStatus.FAILED;
            }
        }

        private void clientConnected(MqttClientConnectedEventArgs obj)
        {
            ConnectionChanged?.Invoke(this, new MQTTConnectionChangedEventArgs(MQTTConnectionState.Connected));
            // Runs on every connection, including automatic reconnects, to restore the remembered
            // topics.
            Resubscribe();
        }

        /// <summary>
        /// While the network check fails this retries itself every second, also raising
        /// Disconnected again on each pass. After Disconnect it does not reconnect.
        /// </summary>
        private async void clientDisconnected(MqttClientDisconnectedEventArgs obj)
        {
            ConnectionChanged?.Invoke(this, new MQTTConnectionChangedEventArgs(MQTTConnectionState.Disconnected));
            if (disconnecting)
                return;
            try
            {
                // Re-checks the network before reconnecting; on failure the method calls itself
                // after one second, which also raises Disconnected again.
                var connectionResult = checkNetConnection();
                if (connectionResult != InstantStatus.SUCCESS)
                {
                    await Task.Delay(1000);
                    clientDisconnected(obj);
                    return;
                }

                await Client.ConnectAsync(clientOptions);
            }
            catch (Exception ex)
            {
            }
        }

        private void messageReceived(MqttApplicationMessageReceivedEventArgs arg)
        {
            MessageReceived?.Invoke(this, arg);
        }

        private void InitHost(string csHostPath = "mapservice.example")
        {
            BrokerHost = csHostPath;
            BrokerPort = 1883;
        }

        private InstantStatus checkNetConnection()
        {

            try
            {
                // A device with no active interface fails straight away. Otherwise a 2000 timeout
                // ping of PingHost, or of the broker host as a URL, decides the result, and any
                // exception counts as FAILED.
                if (!NetworkInterface.GetIsNetworkAvailable())
                    return InstantStatus.FAILED;
                else
                    return RESTManager.Ping(PingHost ?? resolveHost(), 2000);
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        private string resolveHost()
        {
            if (!BrokerHost.StartsWith("http://") && !BrokerHost.StartsWith("https://")) return "http://" + BrokerHost; else return BrokerHost;
        }

        /// <summary>
        /// An empty call returns SUCCESS without contacting the broker. New topics are added to the
        /// list, then the whole list is subscribed in one request. Any grant other than QoS 0
        /// throws, and each failure waits a second and retries, so this returns only on success or
        /// once IsInitialized turns false.
        /// </summary>
        public async Task<InstantStatus> Subscribe(params string[] topics)
        {
            try
            {
                if (!IsInitialized)
                    return InstantStatus.FAILED;
                if (topics.Length > 0)
                {
                    var builder = new TopicFilterBuilder();
                    if (this.topics == null)
                        this.topics = new List<TopicFilter>();
                    foreach (var topic in topics)
                    {
                        if (this.topics.Find(prop => prop.Topic == topic) == null)
                            this.topics.Add(builder.WithTopic(topic).Build());
                    }
                    var results = await Client.SubscribeAsync(this.topics.ToArray());
                    foreach (var result in results.Items)
                    {
                        if (result.ResultCode != MqttClientSubscribeResultCode.GrantedQoS0)
                            throw new Exception("Failed to subscribe to topic: " + result.TopicFilter.Topic + ". Result: " + result.ResultCode);
                    }
                }
                return InstantStatus.SUCCESS;
            }
            catch
            {
                await Task.Delay(1000);
                return await Subscribe(topics);
            }
        }

        /// <summary>
        /// Clears only the local list, so the next Resubscribe sends nothing. The broker's current
        /// subscriptions are not touched.
        /// </summary>
        public void ClearTopics()
        {
            topics?.Clear();
        }

        public async void Resubscribe()
        {
            if (topics == null) return;
            if (!topics.Any()) return;
            await Client.SubscribeAsync(topics.ToArray());
        }

        /// <summary>
        /// Removes the topic locally before asking the broker, so a later reconnect will not
        /// restore it even if UnsubscribeAsync fails. A null topic list throws and returns FAILED.
        /// </summary>
        public async Task<InstantStatus> Unsubscribe(string topic)
        {
            try
            {
                topics.RemoveAll(prop => prop.Topic == topic);
                await Client.UnsubscribeAsync(topic);
                return InstantStatus.SUCCESS;
            }
            catch
            {
                return InstantStatus.FAILED;
            }
        }

        /// <summary>
        /// A null message or empty topic returns INVALID_PARAMETER, and any failure in PublishAsync
        /// propagates to the caller.
        /// </summary>
        public async Task<InstantStatus> Publish(Message message)
        {
            if (!IsInitialized)
                return InstantStatus.FAILED;

            if (message == null)
                return InstantStatus.INVALID_PARAMETER;

            if (string.IsNullOrEmpty(message.Topic))
                return InstantStatus.INVALID_PARAMETER;

            MqttApplicationMessageBuilder builder = new MqttApplicationMessageBuilder();
            builder
                .WithTopic(message.Topic)
                .WithPayload(message.ToBytes())
                .WithQualityOfServiceLevel(MQTTnet.Protocol.MqttQualityOfServiceLevel.ExactlyOnce)
                .Build();

            await Client.PublishAsync(builder.Build());
            return InstantStatus.SUCCESS;
        }

        public static string GetUniqueID()
        {
            // Takes the first 12 characters of the hyphenated form, hyphen included:
            // "3f2504e0-4f89-11d3-..." gives "3f2504e0-4f8".
            return Guid.NewGuid().ToString().Substring(0, 12);
        }
    }

    public class Message
    {
        public string Id { get; set; }
        public string ClientId { get; set; }
        public string Topic { get; set; }
        public string Payload { get; set; }
        /// <summary>
        /// Needed by JsonConvert when rebuilding a message in FromMQTTApplicationMessage.
        /// </summary>
        public Message() { }

        public Message(string clientId, string topic, string payload)
        {
            Id = GenerateMessageUUID();
            ClientId = clientId;
            Topic = topic;
            Payload = payload;
        }

        private static string GenerateMessageUUID()
        {
            // Removes the hyphens, then keeps 20 of the 32 hex digits.
            return Guid.NewGuid().ToString().Replace("-", "").Substring(0, 20);
        }
        public byte[] ToBytes()
        {
            // The whole object, Id, ClientId and Topic included, is serialized and encoded with
            // Encoding.Unicode (UTF-16 little-endian). Payloads must be decoded the same way, as
            // FromMQTTApplicationMessage does.
            return Encoding.Unicode.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(this));
        }

        public static Message FromMQTTApplicationMessage(MqttApplicationMessage message)
        {
            byte[] byteArray = message.Payload;
            return Newtonsoft.Json.JsonConvert.DeserializeObject<Message>(Encoding.Unicode.GetString(byteArray));
        }
    }

    public class MQTTConnectionChangedEventArgs : EventArgs
    {
        public MQTTConnectionState State;
        public MQTTConnectionChangedEventArgs(MQTTConnectionState state)
        {
            this.State = state;
        }
    }
}
