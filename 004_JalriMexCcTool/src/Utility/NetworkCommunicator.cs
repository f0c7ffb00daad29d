/*
 * Wraps one UdpClient tied to a single remote address. StartUdpListener connects it and starts a
 * background thread that blocks on Receive and raises OnUdpDataReceived per datagram;
 * SendUdpDataAsync sends synchronously on the same socket. Errors go to OnErrorOccurred instead of
 * being thrown, and handlers run on the receive thread or the caller's, not the UI thread.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace JalriMex.CcTool.Utility
{
    /// <summary>
    /// UDP 通讯：连到对端的端口，后台接收对端发来的数据报
    /// </summary>
    public class NetworkCommunicator
    {
        private UdpClient udp;

        public event Action<byte[], IPEndPoint> OnUdpDataReceived;

        public event Action<string> OnErrorOccurred;

        /// <summary>
        /// 开始与 ip:port 通讯并在后台接收其回复
        /// </summary>
        public void StartUdpListener(int port, string ip)
        {
            try
            {
                udp = new UdpClient();
                // Connecting lets Send omit the endpoint and makes the socket accept datagrams
                // only from that address.
                udp.Connect(IPAddress.Parse(ip), port);
                new Thread(Receive) { IsBackground = true }.Start();
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke(ex.Message);
            }
        }

        public void SendUdpDataAsync(byte[] data)
        {
            try
            {
                udp.Send(data, data.Length);
            }
            catch (Exception ex)
            {
                OnErrorOccurred?.Invoke(ex.Message);
            }
        }

        private void Receive()
        {
            // Captured so this thread keeps its own socket if a later StartUdpListener replaces
            // udp.
            var client = udp;
            while (true)
            {
                try
                {
                    var remote = new IPEndPoint(IPAddress.Any, 0);
                    var data = client.Receive(ref remote);
                    OnUdpDataReceived?.Invoke(data, remote);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                catch (Exception ex)
                {
                    OnErrorOccurred?.Invoke(ex.Message);
                    // The pause keeps a repeating receive error, such as a port-unreachable reply
                    // reported as SocketException, from spinning the loop.
                    Thread.Sleep(100);
                }
            }
        }
    }
}
