// Stand-in for the MQTTnet 3.0 client API: the types, builders and result codes the callers use.
// The protocol work is in MqttClient.cs.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MQTTnet.Client;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Subscribing;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Protocol
{
    public enum MqttQualityOfServiceLevel { AtMostOnce = 0, AtLeastOnce = 1, ExactlyOnce = 2 }
}

namespace MQTTnet.Packets
{
    public class TopicFilter
    {
        public string Topic { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
    }
}

namespace MQTTnet
{
    public class MqttFactory
    {
        public IMqttClient CreateMqttClient() => new MqttClient();
    }

    public class MqttApplicationMessage
    {
        public string Topic { get; set; }
        public byte[] Payload { get; set; }
        public MqttQualityOfServiceLevel QualityOfServiceLevel { get; set; }
        public bool Retain { get; set; }
    }

    public class MqttApplicationMessageBuilder
    {
        readonly MqttApplicationMessage message = new MqttApplicationMessage { Payload = new byte[0] };
        public MqttApplicationMessageBuilder WithTopic(string topic) { message.Topic = topic; return this; }
        public MqttApplicationMessageBuilder WithPayload(byte[] payload) { message.Payload = payload ?? new byte[0]; return this; }
        public MqttApplicationMessageBuilder WithPayload(string payload) => WithPayload(System.Text.Encoding.UTF8.GetBytes(payload ?? ""));
        public MqttApplicationMessageBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qos) { message.QualityOfServiceLevel = qos; return this; }
        public MqttApplicationMessageBuilder WithRetainFlag(bool retain = true) { message.Retain = retain; return this; }
        public MqttApplicationMessage Build()
        {
            // A missing topic throws InvalidOperationException in this stub; MQTTnet's builder
            // throws its own MqttProtocolViolationException for the same case.
            if (string.IsNullOrEmpty(message.Topic)) throw new InvalidOperationException("Topic is not set.");
            return new MqttApplicationMessage { Topic = message.Topic, Payload = message.Payload, QualityOfServiceLevel = message.QualityOfServiceLevel, Retain = message.Retain };
        }
    }

    public class TopicFilterBuilder
    {
        string topic;
        MqttQualityOfServiceLevel qos;
        public TopicFilterBuilder WithTopic(string topic) { this.topic = topic; return this; }
        public TopicFilterBuilder WithQualityOfServiceLevel(MqttQualityOfServiceLevel qos) { this.qos = qos; return this; }
        /// <summary>
        /// This stub accepts a null or empty topic; MQTTnet's TopicFilterBuilder throws when no
        /// topic is set.
        /// </summary>
        public TopicFilter Build() => new TopicFilter { Topic = topic, QualityOfServiceLevel = qos };
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(string clientId, MqttApplicationMessage message) { ClientId = clientId; ApplicationMessage = message; }
        public string ClientId { get; }
        public MqttApplicationMessage ApplicationMessage { get; }
    }
}

namespace MQTTnet.Client.Options
{
    public interface IMqttClientOptions
    {
        string ClientId { get; }
        /// <summary>
        /// In this stub, Server and Port sit on the options themselves; in MQTTnet they belong to
        /// the TCP channel options reached through ChannelOptions.
        /// </summary>
        string Server { get; }
        int Port { get; }
        bool CleanSession { get; }
        TimeSpan KeepAlivePeriod { get; }
    }

    public class MqttClientOptions : IMqttClientOptions
    {
        public string ClientId { get; set; }
        public string Server { get; set; }
        public int Port { get; set; } = 1883;
        public bool CleanSession { get; set; } = true;
        public TimeSpan KeepAlivePeriod { get; set; } = TimeSpan.FromSeconds(15);
    }

    public class MqttClientOptionsBuilder
    {
        readonly MqttClientOptions options = new MqttClientOptions();
        public MqttClientOptionsBuilder WithClientId(string id) { options.ClientId = id; return this; }
        public MqttClientOptionsBuilder WithTcpServer(string server, int? port = null) { options.Server = server; options.Port = port ?? 1883; return this; }
        public MqttClientOptionsBuilder WithCleanSession(bool clean = true) { options.CleanSession = clean; return this; }
        public MqttClientOptionsBuilder WithKeepAlivePeriod(TimeSpan period) { options.KeepAlivePeriod = period; return this; }
        public IMqttClientOptions Build() => options;
    }
}

namespace MQTTnet.Client.Connecting
{
    public enum MqttClientConnectResultCode
    {
        /// <summary>
        /// These values are the raw MQTT 3.1.1 CONNACK return codes that the client casts from the
        /// reply. MQTTnet numbers the same names by MQTT 5 reason codes, so NotAuthorized is 135
        /// there and 5 here.
        /// </summary>
        Success = 0, UnsupportedProtocolVersion = 1, ClientIdentifierNotValid = 2, ServerUnavailable = 3, BadUserNameOrPassword = 4, NotAuthorized = 5
    }

    public class MqttClientAuthenticateResult
    {
        public MqttClientConnectResultCode ResultCode { get; set; }
        public bool IsSessionPresent { get; set; }
    }

    public class MqttClientConnectedEventArgs : EventArgs
    {
        public MqttClientConnectedEventArgs(MqttClientAuthenticateResult result) { AuthenticateResult = result; }
        public MqttClientAuthenticateResult AuthenticateResult { get; }
    }
}

namespace MQTTnet.Client.Disconnecting
{
    public class MqttClientDisconnectedEventArgs : EventArgs
    {
        public MqttClientDisconnectedEventArgs(bool clientWasConnected, Exception exception) { ClientWasConnected = clientWasConnected; Exception = exception; }
        public bool ClientWasConnected { get; }
        public Exception Exception { get; }
    }
}

namespace MQTTnet.Client.Subscribing
{
    public enum MqttClientSubscribeResultCode { GrantedQoS0 = 0, GrantedQoS1 = 1, GrantedQoS2 = 2, UnspecifiedError = 0x80 }

    public class MqttClientSubscribeResultItem
    {
        public MqttClientSubscribeResultItem(TopicFilter topicFilter, MqttClientSubscribeResultCode resultCode) { TopicFilter = topicFilter; ResultCode = resultCode; }
        public TopicFilter TopicFilter { get; }
        public MqttClientSubscribeResultCode ResultCode { get; }
    }

    public class MqttClientSubscribeResult
    {
        public List<MqttClientSubscribeResultItem> Items { get; } = new List<MqttClientSubscribeResultItem>();
    }
}

namespace MQTTnet.Client
{
    public interface IMqttClient : IDisposable
    {
        bool IsConnected { get; }
        /// <summary>
        /// Handlers are plain delegates in this stub; MQTTnet keeps handler objects behind these
        /// properties, which its Use...Handler extensions wrap around the delegate.
        /// </summary>
        Action<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceivedHandler { get; set; }
        Action<MqttClientConnectedEventArgs> ConnectedHandler { get; set; }
        Action<MqttClientDisconnectedEventArgs> DisconnectedHandler { get; set; }
        Task<MqttClientAuthenticateResult> ConnectAsync(IMqttClientOptions options);
        Task DisconnectAsync();
        Task<MqttClientSubscribeResult> SubscribeAsync(params TopicFilter[] topicFilters);
        Task UnsubscribeAsync(params string[] topics);
        Task PublishAsync(MqttApplicationMessage message);
    }

    public static class MqttClientExtensions
    {
        public static IMqttClient UseApplicationMessageReceivedHandler(this IMqttClient client, Action<MqttApplicationMessageReceivedEventArgs> handler) { client.ApplicationMessageReceivedHandler = handler; return client; }
        public static IMqttClient UseConnectedHandler(this IMqttClient client, Action<MqttClientConnectedEventArgs> handler) { client.ConnectedHandler = handler; return client; }
        public static IMqttClient UseDisconnectedHandler(this IMqttClient client, Action<MqttClientDisconnectedEventArgs> handler) { client.DisconnectedHandler = handler; return client; }
    }
}
