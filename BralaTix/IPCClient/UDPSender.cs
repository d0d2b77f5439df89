using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace BralaTix.IPCClient
{
    class UDPSender
    {
        private const int kPort = 3030;
        private const int KUiPort = 5957;

        public static void SendMessage(string jsonEncoded)
        {
            UdpClient _udpClient = new UdpClient();
            var kIpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), kPort);
            _udpClient.Connect(kIpEndPoint);
            var payload = Encoding.UTF8.GetBytes(jsonEncoded);
            _udpClient.Send(payload, payload.Length);
            _udpClient.Close();
        }

        public static void SendMessageTvnServer(short type, string ip)
        {
            UdpClient _udpClient = new UdpClient();
            var kIpEndPoint = new IPEndPoint(IPAddress.Parse("127.0.0.1"), KUiPort);
            _udpClient.Connect(kIpEndPoint);
            var nType = BitConverter.GetBytes(type);
            if (IPAddress.TryParse(ip, out var ipAddress))
            {
                var payload = nType.Concat(ipAddress.GetAddressBytes()).ToArray();
                _udpClient.Send(payload, payload.Length);
            }
            else if (IPAddress.TryParse("0.0.0.0", out var ln))
            {
                var payload = nType.Concat(ln.GetAddressBytes()).ToArray();
                _udpClient.Send(payload, payload.Length);
            }
            _udpClient.Close();
        }

        /// <summary>
        /// This nested enum is private to the class, and inside the class its name hides
        /// BralaTix.MessageType.
        /// </summary>
        enum MessageType : int
        {
            ip = 0,
            reserved = 1,
        }
    }
}
