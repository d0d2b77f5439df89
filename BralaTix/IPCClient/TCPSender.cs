using NLog;
using Newtonsoft.Json;
using BralaTix;
using System;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace BralaTix.IPCClient
{
    class TCPSender
    {
        private System.Windows.Threading.Dispatcher _dispatcher;
        private IPAddress _ipAddress = IPAddress.Parse("127.0.0.1");
        private const int _port = 5960;
        private IPAddress _ipAddressNotif = IPAddress.Parse("127.0.0.1");
        private const int _portNotif = 5957;
        private Thread _thread;
        private Socket _socket;
        bool _isClientConnected;
        public Process PipeProcess { get; set; }
        private IPEndPoint _ipEndPoint => new IPEndPoint(_ipAddress, _port);
        private IPEndPoint _iPEndPointNotif => new IPEndPoint(_ipAddressNotif, _portNotif);
        private int nErrCounter = 0;
        readonly Logger _log = LogManager.GetLogger("securetunnel");

        public TCPSender()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public bool IsClientConnected
        {
            get { return _isClientConnected; }
            private set
            {
                _isClientConnected = value;
            }
        }

        public void SendNotifTvnServer(short type, string ip)
        {
            try
            {
                TcpClient tcp = new TcpClient();
                tcp.Connect(_iPEndPointNotif);
                var nType = BitConverter.GetBytes(type);
                if (IPAddress.TryParse(ip, out var ipAddress))
                {
                    var payload = nType.Concat(ipAddress.GetAddressBytes()).ToArray();
                    tcp.Client.Send(payload);
                }
                else if (IPAddress.TryParse("0.0.0.0", out var ln))
                {
                    var payload = nType.Concat(ln.GetAddressBytes()).ToArray();
                    tcp.Client.Send(payload);
                }
                tcp.Close();
            }
            catch (Exception ex)
            {
                _log.Error("Error in SendNotifTvnServer : " + ex.Message);
            }
        }

        public void SendChatMessage(string message)
        {
            try
            {
                // Connected alone can stay true after the peer closes, so the helper's poll check
                // decides whether to reconnect first.
                if (!IsSocketConnected(_socket))
                {
                    this.Connect();
                }
                if (_socket != null && _socket.Connected)
                    this._socket.Send(Encoding.Unicode.GetBytes(message));

            }
            catch (Exception ex)
            {
                _log.Error("Error sending chat to server: " + ex.Message);
            }
        }

        public void Connect()
        {
            try
            {
                if (_socket == null)
                {
                    _socket = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
                if (!IsSocketConnected(_socket))
                {
                    _socket.Connect(_ipEndPoint);

                    _thread = new Thread(() => ReceiveMessages());
                    _thread.Start();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error sending chat to server: " + ex.Message);
                this.Disconnect();
                if (ex.Message.Contains("Once the socket has been disconnected"))
                {
                    nErrCounter++;
                    // With the counter starting at 0, the first such failure raises it to 1 and
                    // retries once; a second raises it to 2 and resets it to 0 without retrying.
                    if (nErrCounter < 2)
                    {
                        this.Connect();
                    }
                    else
                    {
                        nErrCounter = 0;
                    }
                }
                else if (ex.Message.Contains("No connection could be made"))
                {
                    nErrCounter = 0;
                    string nmessage = ": chat_message: [Error] Cannot establish connection. Try again later. \n " + ex.Message;
                    SendReplyMessage(nmessage);
                }
            }
        }

        public static bool IsSocketConnected(Socket s)
        {
            if (s == null)
                return false;
            if (!s.Connected)
            {
                return false;
            }
            else
            {
                // Poll with 1000 microseconds returns true for a readable socket; readable with no
                // bytes available means the peer has closed, so the connection counts as gone.
                if (s.Available == 0)
                    if (s.Poll(1000, SelectMode.SelectRead))
                        return false;
            }
            return true;
        }

        public void ReceiveMessages()
        {
            while (true)
            {
                // A fresh 5000-byte buffer per read starts zeroed, so trimming '\0' strips the
                // unused tail after the whole buffer is decoded as UTF-16.
                byte[] receiveBuffer = new byte[5000];
                try
                {

                    if (!IsSocketConnected(_socket))
                    {
                        // Invoke blocks this background thread until Disconnect has run on the
                        // dispatcher thread; the loop then returns and the thread ends.
                        _dispatcher.Invoke(() => { this.Disconnect(); });
                        return;
                    }
                    var n = _socket.Receive(receiveBuffer);
                    if (n > 0)
                    {
                        string nMessage = Encoding.Unicode.GetString(receiveBuffer).Trim('\0');
                        SendReplyMessage(nMessage);
                    }
                }
                catch (Exception)
                {
                    _dispatcher.Invoke(() => { this.Disconnect(); });
                    return;
                }
            }
        }

        /// <summary>
        /// Writes one line to PipeProcess standard input and flushes so the child sees it at once;
        /// with no process set, the message is dropped.
        /// </summary>
        private void SendReplyMessage(string message)
        {
            if (this.PipeProcess != null)
            {
                PipeProcess.StandardInput.WriteLine(message);
                PipeProcess.StandardInput.Flush();
            }
        }

        private void Disconnect()
        {
            try
            {
                if (_socket != null && _thread != null)
                {
                    // Shuts down both directions before disposing; nulling both fields makes
                    // IsSocketConnected report false, so the next Connect builds a new socket and
                    // receive thread.
                    _socket.Shutdown(SocketShutdown.Both);
                    _socket.Dispose();
                    _socket = null;
                    _thread = null;
                }
            }
            catch (Exception ex)
            {
                _log.Error("Error in TCP server disconnect : " + ex.Message);
            }
        }

    }
}
