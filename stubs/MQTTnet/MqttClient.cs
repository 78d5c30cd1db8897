// Stand-in for MQTTnet's client: MQTT 3.1.1 over plain TCP (CONNECT, SUBSCRIBE, UNSUBSCRIBE,
// PUBLISH with QoS 0-2 both ways, PINGREQ keep-alive, DISCONNECT), as spoken by mosquitto.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Client.Connecting;
using MQTTnet.Client.Disconnecting;
using MQTTnet.Client.Options;
using MQTTnet.Client.Subscribing;
using MQTTnet.Packets;
using MQTTnet.Protocol;

namespace MQTTnet.Client
{
    public class MqttClient : IMqttClient
    {
        const int CONNECT = 1, CONNACK = 2, PUBLISH = 3, PUBACK = 4, PUBREC = 5, PUBREL = 6, PUBCOMP = 7,
            SUBSCRIBE = 8, SUBACK = 9, UNSUBSCRIBE = 10, UNSUBACK = 11, PINGREQ = 12, DISCONNECT = 14;
        static readonly TimeSpan ReplyTimeout = TimeSpan.FromSeconds(10);

        readonly object writeLock = new object();
        readonly Dictionary<int, TaskCompletionSource<byte[]>> waiting = new Dictionary<int, TaskCompletionSource<byte[]>>();
        readonly HashSet<int> incomingExactlyOnce = new HashSet<int>();
        TcpClient tcp;
        Stream stream;
        Timer keepAlive;
        Task dispatch = Task.CompletedTask;
        int lastPacketId;
        volatile bool connected;

        public bool IsConnected => connected;
        public Action<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceivedHandler { get; set; }
        public Action<MqttClientConnectedEventArgs> ConnectedHandler { get; set; }
        public Action<MqttClientDisconnectedEventArgs> DisconnectedHandler { get; set; }
        string clientId;

        public async Task<MqttClientAuthenticateResult> ConnectAsync(IMqttClientOptions options)
        {
            if (connected) throw new InvalidOperationException("The client is already connected.");
            clientId = options.ClientId ?? "";
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(options.Server, options.Port).ConfigureAwait(false);
                tcp = client;
                stream = client.GetStream();
                var body = new List<byte>();
                AddString(body, "MQTT");
                body.Add(4);
                body.Add((byte)(options.CleanSession ? 0x02 : 0x00));
                AddId(body, (int)options.KeepAlivePeriod.TotalSeconds);
                AddString(body, clientId);
                Send(CONNECT << 4, body);
                var reply = await Task.Run(() => ReadPacket(stream)).ConfigureAwait(false);
                if (reply.Header >> 4 != CONNACK || reply.Body.Length < 2) throw new IOException("The broker did not answer CONNECT with CONNACK.");
                var result = new MqttClientAuthenticateResult { IsSessionPresent = (reply.Body[0] & 1) != 0, ResultCode = (MqttClientConnectResultCode)reply.Body[1] };
                // A refused CONNACK closes the socket and comes back as a result carrying its
                // code. MQTTnet's ConnectAsync throws MqttConnectingFailedException instead, so
                // here callers must check ResultCode.
                if (result.ResultCode != MqttClientConnectResultCode.Success)
                {
                    client.Close();
                    return result;
                }
                connected = true;
                var reader = new Thread(ReadLoop) { IsBackground = true, Name = "MQTT reader " + clientId };
                reader.Start();
                int period = (int)options.KeepAlivePeriod.TotalMilliseconds;
                // This stub sends PINGREQ every half period, whatever else was sent, and never
                // waits for PINGRESP, which ReadLoop drops. MQTTnet's keep-alive waits for the
                // PINGRESP and disconnects when it does not arrive.
                if (period > 0) keepAlive = new Timer(_ => { try { Send(PINGREQ << 4, new List<byte>()); } catch { } }, null, period / 2, period / 2);
                ConnectedHandler?.Invoke(new MqttClientConnectedEventArgs(result));
                return result;
            }
            catch
            {
                client.Close();
                throw;
            }
        }

        public Task DisconnectAsync()
        {
            if (connected)
            {
                try { Send(DISCONNECT << 4, new List<byte>()); } catch { }
                Close(null);
            }
            return Task.CompletedTask;
        }

        public async Task<MqttClientSubscribeResult> SubscribeAsync(params TopicFilter[] topicFilters)
        {
            int id = NextId();
            var body = new List<byte>();
            AddId(body, id);
            foreach (var filter in topicFilters)
            {
                AddString(body, filter.Topic);
                body.Add((byte)filter.QualityOfServiceLevel);
            }
            var reply = await Request((SUBSCRIBE << 4) | 0x02, body, SUBACK, id).ConfigureAwait(false);
            var result = new MqttClientSubscribeResult();
            for (int i = 0; i < topicFilters.Length; i++)
                result.Items.Add(new MqttClientSubscribeResultItem(topicFilters[i], (MqttClientSubscribeResultCode)(2 + i < reply.Length ? reply[2 + i] : 0x80)));
            return result;
        }

        public async Task UnsubscribeAsync(params string[] topics)
        {
            int id = NextId();
            var body = new List<byte>();
            AddId(body, id);
            foreach (var topic in topics) AddString(body, topic);
            await Request((UNSUBSCRIBE << 4) | 0x02, body, UNSUBACK, id).ConfigureAwait(false);
        }

        /// <summary>
        /// This stub's PublishAsync returns no result; MQTTnet's returns an MqttClientPublishResult
        /// carrying the broker's reason code.
        /// </summary>
        public async Task PublishAsync(MqttApplicationMessage message)
        {
            int qos = (int)message.QualityOfServiceLevel;
            var body = new List<byte>();
            AddString(body, message.Topic);
            int id = qos > 0 ? NextId() : 0;
            if (qos > 0) AddId(body, id);
            body.AddRange(message.Payload ?? new byte[0]);
            int header = (PUBLISH << 4) | (qos << 1) | (message.Retain ? 1 : 0);
            if (qos == 0) { Send(header, body); return; }
            if (qos == 1) { await Request(header, body, PUBACK, id).ConfigureAwait(false); return; }
            await Request(header, body, PUBREC, id).ConfigureAwait(false);
            var release = new List<byte>();
            AddId(release, id);
            await Request((PUBREL << 4) | 0x02, release, PUBCOMP, id).ConfigureAwait(false);
        }

        public void Dispose()
        {
            Close(null);
        }

        int NextId()
        {
            int id = Interlocked.Increment(ref lastPacketId) % 0xFFFF;
            return id == 0 ? NextId() : id;
        }

        async Task<byte[]> Request(int header, List<byte> body, int replyType, int id)
        {
            // Calls made before connecting or after the connection closed throw
            // InvalidOperationException in this stub, where MQTTnet throws
            // MqttCommunicationException.
            if (!connected) throw new InvalidOperationException("The client is not connected.");
            var reply = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            lock (waiting) waiting[(replyType << 16) | id] = reply;
            Send(header, body);
            if (await Task.WhenAny(reply.Task, Task.Delay(ReplyTimeout)).ConfigureAwait(false) != reply.Task)
            {
                lock (waiting) waiting.Remove((replyType << 16) | id);
                // The wait here is a fixed ten seconds and ends in TimeoutException. MQTTnet takes
                // CommunicationTimeout from the options and throws
                // MqttCommunicationTimedOutException.
                throw new TimeoutException("No answer from the broker.");
            }
            return await reply.Task.ConfigureAwait(false);
        }

        void Send(int header, List<byte> body)
        {
            var packet = new List<byte> { (byte)header };
            int length = body.Count;
            do
            {
                byte b = (byte)(length % 128);
                length /= 128;
                packet.Add(length > 0 ? (byte)(b | 0x80) : b);
            } while (length > 0);
            packet.AddRange(body);
            var bytes = packet.ToArray();
            lock (writeLock)
            {
                var s = stream ?? throw new InvalidOperationException("The client is not connected.");
                s.Write(bytes, 0, bytes.Length);
                s.Flush();
            }
        }

        static (int Header, byte[] Body) ReadPacket(Stream s)
        {
            int header = ReadByte(s), length = 0, shift = 1, b;
            do
            {
                b = ReadByte(s);
                length += (b & 0x7F) * shift;
                shift *= 128;
            } while ((b & 0x80) != 0);
            var body = new byte[length];
            for (int read = 0; read < length;)
            {
                int n = s.Read(body, read, length - read);
                if (n <= 0) throw new EndOfStreamException();
                read += n;
            }
            return (header, body);
        }

        static int ReadByte(Stream s)
        {
            int b = s.ReadByte();
            if (b < 0) throw new EndOfStreamException();
            return b;
        }

        void ReadLoop()
        {
            try
            {
                while (connected)
                {
                    var (header, body) = ReadPacket(stream);
                    int type = header >> 4;
                    int id = body.Length >= 2 ? (body[0] << 8) | body[1] : 0;
                    if (type == PUBLISH) Received(header, body);
                    else if (type == PUBREL)
                    {
                        lock (incomingExactlyOnce) incomingExactlyOnce.Remove(id);
                        Send(PUBCOMP << 4, new List<byte> { body[0], body[1] });
                    }
                    else
                    {
                        TaskCompletionSource<byte[]> reply;
                        lock (waiting)
                            if (waiting.TryGetValue((type << 16) | id, out reply)) waiting.Remove((type << 16) | id);
                        reply?.TrySetResult(body);
                    }
                }
            }
            catch (Exception ex)
            {
                Close(ex);
            }
        }

        void Received(int header, byte[] body)
        {
            int qos = (header >> 1) & 3;
            int topicLength = (body[0] << 8) | body[1];
            string topic = Encoding.UTF8.GetString(body, 2, topicLength);
            int pos = 2 + topicLength, id = 0;
            if (qos > 0) { id = (body[pos] << 8) | body[pos + 1]; pos += 2; }
            var payload = new byte[body.Length - pos];
            Array.Copy(body, pos, payload, 0, payload.Length);
            bool deliver = true;
            if (qos == 1) Send(PUBACK << 4, Id(id));
            else if (qos == 2)
            {
                // Exactly once: a resent PUBLISH before our PUBREC was released is not handed on again.
                lock (incomingExactlyOnce) deliver = incomingExactlyOnce.Add(id);
                Send(PUBREC << 4, Id(id));
            }
            if (!deliver) return;
            var args = new MqttApplicationMessageReceivedEventArgs(clientId, new MqttApplicationMessage
            {
                Topic = topic, Payload = payload, QualityOfServiceLevel = (MqttQualityOfServiceLevel)qos, Retain = (header & 1) != 0
            });
            // Handed on in order, off the reader thread, so a handler may publish and wait.
            lock (writeLock) dispatch = dispatch.ContinueWith(_ => ApplicationMessageReceivedHandler?.Invoke(args));
        }

        void Close(Exception ex)
        {
            bool was;
            lock (writeLock)
            {
                was = connected;
                connected = false;
                keepAlive?.Dispose();
                keepAlive = null;
                tcp?.Close();
                tcp = null;
                stream = null;
            }
            lock (waiting)
            {
                foreach (var reply in waiting.Values) reply.TrySetException(new IOException("Connection closed.", ex));
                waiting.Clear();
            }
            if (was) Task.Run(() => DisconnectedHandler?.Invoke(new MqttClientDisconnectedEventArgs(true, ex)));
        }

        static List<byte> Id(int id) => new List<byte> { (byte)(id >> 8), (byte)id };
        static void AddId(List<byte> body, int id) => body.AddRange(Id(id));

        static void AddString(List<byte> body, string value)
        {
            var bytes = Encoding.UTF8.GetBytes(value ?? "");
            AddId(body, bytes.Length);
            body.AddRange(bytes);
        }
    }
}
