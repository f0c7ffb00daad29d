// Stand-in for the old MQTTnet client library (namespaces MQTTnet, MQTTnet.Core, MQTTnet.Core.Client)
// that the scale tool's MQTTBLL calls: a small MQTT 3.1.1 client over TCP with only the members it
// uses, plus SubscribeAsync for its subscription. It receives QoS 0 and 1 messages and pings the
// broker within the keep-alive period so the connection holds.
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MQTTnet.Core;
using MQTTnet.Core.Client;

namespace MQTTnet
{
    public class MqttClientFactory
    {
        public MqttClient CreateMqttClient() => new MqttClient();
    }
}

namespace MQTTnet.Core
{
    public class MqttApplicationMessage
    {
        public string Topic { get; set; }

        public byte[] Payload { get; set; }
    }

    public class MqttApplicationMessageReceivedEventArgs : EventArgs
    {
        public MqttApplicationMessageReceivedEventArgs(MqttApplicationMessage applicationMessage)
        {
            ApplicationMessage = applicationMessage;
        }

        public MqttApplicationMessage ApplicationMessage { get; }
    }
}

namespace MQTTnet.Core.Client
{
    public class MqttClientTcpOptions
    {
        /// <summary>Broker host, or host:port (port 1883 when none is given)</summary>
        public string Server { get; set; }

        public string ClientId { get; set; }

        public string UserName { get; set; }

        public string Password { get; set; }

        public bool CleanSession { get; set; }
    }

    public class MqttClient
    {
        private const byte KeepAliveSeconds = 30;
        private readonly SemaphoreSlim sendLock = new SemaphoreSlim(1);
        private TcpClient tcp;
        private TaskCompletionSource<byte[]> subAck;
        private ushort packetId;

        public bool IsConnected => tcp != null;

        public event EventHandler Connected;

        public event EventHandler Disconnected;

        public event EventHandler<MqttApplicationMessageReceivedEventArgs> ApplicationMessageReceived;

        public async Task ConnectAsync(MqttClientTcpOptions options)
        {
            if (IsConnected)
                throw new InvalidOperationException("MQTT client is already connected");
            string host = options.Server;
            int port = 1883, colon = host.LastIndexOf(':');
            if (colon > 0)
            {
                port = int.Parse(host.Substring(colon + 1));
                host = host.Substring(0, colon);
            }
            var client = new TcpClient();
            try
            {
                await client.ConnectAsync(host, port);
                var body = new MemoryStream();
                Write(body, "MQTT");
                body.WriteByte(4);
                body.WriteByte((byte)((options.UserName != null ? 0x80 : 0) | (options.Password != null ? 0x40 : 0) | (options.CleanSession ? 2 : 0)));
                body.WriteByte(0);
                body.WriteByte(KeepAliveSeconds);
                Write(body, options.ClientId ?? "");
                if (options.UserName != null)
                    Write(body, options.UserName);
                if (options.Password != null)
                    Write(body, options.Password);
                await Send(client, 0x10, body.ToArray());
                var (header, ack) = await Read(client.GetStream());
                if (header != 0x20 || ack[1] != 0)
                    throw new IOException("MQTT connection refused, return code " + ack[1]);
            }
            catch
            {
                client.Close();
                throw;
            }
            if (Interlocked.CompareExchange(ref tcp, client, null) != null)
            {
                client.Close();
                throw new InvalidOperationException("MQTT client is already connected");
            }
            Connected?.Invoke(this, EventArgs.Empty);
            Task.Run(() => Receive(client));
            Task.Run(() => Ping(client));
        }

        /// <summary>Subscribes at QoS 1 and waits for the broker's answer</summary>
        public async Task SubscribeAsync(string topic)
        {
            var client = tcp ?? throw new InvalidOperationException("MQTT client is not connected");
            var body = new MemoryStream();
            packetId = (ushort)(packetId % ushort.MaxValue + 1);
            body.WriteByte((byte)(packetId >> 8));
            body.WriteByte((byte)packetId);
            Write(body, topic);
            body.WriteByte(1);
            subAck = new TaskCompletionSource<byte[]>(TaskCreationOptions.RunContinuationsAsynchronously);
            await Send(client, 0x82, body.ToArray());
            if ((await subAck.Task)[2] == 0x80)
                throw new IOException("MQTT subscription refused: " + topic);
        }

        public async Task DisconnectAsync()
        {
            var client = tcp;
            if (client == null)
                return;
            try
            {
                await Send(client, 0xE0, new byte[0]);
            }
            catch (Exception)
            {
            }
            Close(client);
        }

        private async Task Receive(TcpClient client)
        {
            try
            {
                var stream = client.GetStream();
                while (true)
                {
                    var (header, data) = await Read(stream);
                    if (header >> 4 == 9)
                    {
                        subAck?.TrySetResult(data);
                    }
                    else if (header >> 4 == 3)
                    {
                        int at = 2 + (data[0] << 8 | data[1]);
                        string topic = Encoding.UTF8.GetString(data, 2, at - 2);
                        // Any QoS bit set is handled as QoS 1: the two-byte message id is cut from
                        // the payload and a PUBACK (0x40) is sent, so a QoS 2 message gets a
                        // PUBACK here, unlike MQTTnet, which answers QoS 2 with PUBREC and
                        // completes the PUBREL/PUBCOMP exchange.
                        bool ack = (header & 6) != 0;
                        var payload = new byte[data.Length - at - (ack ? 2 : 0)];
                        Array.Copy(data, data.Length - payload.Length, payload, 0, payload.Length);
                        ApplicationMessageReceived?.Invoke(this, new MqttApplicationMessageReceivedEventArgs(new MqttApplicationMessage { Topic = topic, Payload = payload }));
                        if (ack)
                            await Send(client, 0x40, new[] { data[at], data[at + 1] });
                    }
                }
            }
            catch (Exception)
            {
                Close(client);
            }
        }

        private async Task Ping(TcpClient client)
        {
            try
            {
                while (tcp == client)
                {
                    await Task.Delay(KeepAliveSeconds * 500);
                    await Send(client, 0xC0, new byte[0]);
                }
            }
            catch (Exception)
            {
                Close(client);
            }
        }

        /// <summary>Closes this connection once, if it is still the current one</summary>
        private void Close(TcpClient client)
        {
            if (Interlocked.CompareExchange(ref tcp, null, client) != client)
                return;
            client.Close();
            subAck?.TrySetException(new IOException("MQTT connection closed"));
            Disconnected?.Invoke(this, EventArgs.Empty);
        }

        private async Task Send(TcpClient client, byte header, byte[] body)
        {
            var packet = new MemoryStream();
            packet.WriteByte(header);
            int length = body.Length;
            do
            {
                packet.WriteByte((byte)(length % 128 | (length > 127 ? 128 : 0)));
                length /= 128;
            } while (length > 0);
            packet.Write(body, 0, body.Length);
            await sendLock.WaitAsync();
            try
            {
                await client.GetStream().WriteAsync(packet.ToArray(), 0, (int)packet.Length);
            }
            finally
            {
                sendLock.Release();
            }
        }

        private static async Task<(byte, byte[])> Read(Stream stream)
        {
            byte header = (await ReadExactly(stream, 1))[0];
            int length = 0, shift = 0;
            byte b;
            do
            {
                b = (await ReadExactly(stream, 1))[0];
                length |= (b & 127) << shift;
                shift += 7;
            } while ((b & 128) != 0);
            return (header, await ReadExactly(stream, length));
        }

        private static async Task<byte[]> ReadExactly(Stream stream, int count)
        {
            var buffer = new byte[count];
            for (int read = 0; read < count;)
            {
                int n = await stream.ReadAsync(buffer, read, count - read);
                if (n == 0)
                    throw new EndOfStreamException();
                read += n;
            }
            return buffer;
        }

        private static void Write(Stream stream, string text)
        {
            var bytes = Encoding.UTF8.GetBytes(text);
            stream.WriteByte((byte)(bytes.Length >> 8));
            stream.WriteByte((byte)bytes.Length);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
