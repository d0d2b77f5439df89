// Stand-in for the SharpXMPP library, which no registry serves: an XMPP client connection over TCP
// (RFC 6120: stream, SASL PLAIN, resource binding, stanzas).
using System;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using SharpXMPP.XMPP;
using SharpXMPP.XMPP.Client.Capabities;
using SharpXMPP.XMPP.Client.Elements;

namespace SharpXMPP
{
    public class XmppTcpConnection
    {
        public static readonly XNamespace Client = "jabber:client";
        private static readonly XNamespace Sasl = "urn:ietf:params:xml:ns:xmpp-sasl";
        private static readonly XNamespace Bind = "urn:ietf:params:xml:ns:xmpp-bind";
        private readonly string _ns;
        private readonly string _password;
        private TcpClient _tcp;
        private Stream _stream;
        private XmlReader _reader;
        private readonly object _sendLock = new object();
        private int _id;
        private volatile bool _closed;

        public XmppTcpConnection(string ns, JID jid, string password)
        {
            _ns = ns;
            Jid = jid;
            _password = password;
            Capabilities = new CapabilitiesManager();
        }

        public JID Jid { get; private set; }
        public CapabilitiesManager Capabilities { get; set; }
        protected virtual int TcpPort { get; set; } = 5222;

        public event EventHandler SignedIn = delegate { };
        public event EventHandler<XMPPMessage> Message = delegate { };
        public event EventHandler<XElement> Iq = delegate { };
        public event EventHandler<string> ConnectionFailed = delegate { };

        // Connects, logs in and binds a resource; throws with the reason when the server refuses.
        public void Connect()
        {
            _tcp = new TcpClient(Jid.Domain, TcpPort);
            _stream = _tcp.GetStream();
            XElement features = OpenStream();
            if (!features.Elements(Sasl + "mechanisms").Elements(Sasl + "mechanism").Any(m => m.Value == "PLAIN"))
            {
                throw new XmppException("no PLAIN authentication offered");
            }
            string credentials = Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + Jid.User + "\0" + _password));
            Send(new XElement(Sasl + "auth", new XAttribute("mechanism", "PLAIN"), credentials));
            XElement answer = ReadElement();
            if (answer.Name != Sasl + "success")
            {
                throw new XmppException(answer.Elements().Select(e => e.Name.LocalName).FirstOrDefault() ?? "authentication failed");
            }
            OpenStream();
            XElement bound = Query(new XElement(Client + "iq", new XAttribute("type", "set"),
                new XElement(Bind + "bind", new XElement(Bind + "resource", Jid.Resource ?? "SharpXMPP"))));
            Jid = new JID(bound.Descendants(Bind + "jid").First().Value);
            SignedIn(this, EventArgs.Empty);
            new Thread(ReadStanzas) { IsBackground = true }.Start();
        }

        public string NextId()
        {
            return "id" + Interlocked.Increment(ref _id);
        }

        public void Send(XElement stanza)
        {
            SendText(stanza.ToString(SaveOptions.DisableFormatting));
        }

        public void Close()
        {
            _closed = true;
            try
            {
                SendText("</stream:stream>");
                _tcp.Close();
            }
            catch (Exception)
            {
            }
        }

        private void SendText(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            lock (_sendLock)
            {
                _stream.Write(data, 0, data.Length);
            }
        }

        private XElement OpenStream()
        {
            SendText("<?xml version='1.0'?><stream:stream to='" + Jid.Domain + "' version='1.0' xmlns='" + _ns +
                     "' xmlns:stream='http://etherx.jabber.org/streams'>");
            _reader = XmlReader.Create(_stream, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit });
            _reader.MoveToContent();
            return ReadElement();
        }

        // Reads the next child of the stream element; the reader stays on it, so that nothing
        // past it is waited for.
        private XElement ReadElement()
        {
            _reader.Read();
            _reader.MoveToContent();
            if (_reader.NodeType != XmlNodeType.Element)
            {
                throw new XmppException("stream closed");
            }
            XElement element;
            using (XmlReader subtree = _reader.ReadSubtree())
            {
                element = XElement.Load(subtree);
            }
            if (element.Name.LocalName == "error" && element.Name.NamespaceName == "http://etherx.jabber.org/streams")
            {
                throw new XmppException(element.Elements().Select(e => e.Name.LocalName).FirstOrDefault() ?? "error");
            }
            return element;
        }

        private XElement Query(XElement iq)
        {
            string id = NextId();
            iq.SetAttributeValue("id", id);
            Send(iq);
            XElement answer;
            while ((string)(answer = ReadElement()).Attribute("id") != id)
            {
            }
            if ((string)answer.Attribute("type") != "result")
            {
                throw new XmppException(answer.Descendants().Select(e => e.Name.LocalName).LastOrDefault() ?? "error");
            }
            return answer;
        }

        private void ReadStanzas()
        {
            try
            {
                while (true)
                {
                    XElement stanza = ReadElement();
                    if (stanza.Name == Client + "message")
                    {
                        Message(this, new XMPPMessage(stanza));
                    }
                    else if (stanza.Name == Client + "iq")
                    {
                        Iq(this, stanza);
                    }
                }
            }
            catch (Exception e)
            {
                if (!_closed)
                {
                    ConnectionFailed(this, e.Message);
                }
            }
        }
    }

    public class XmppException : Exception
    {
        public XmppException(string message) : base(message)
        {
        }
    }
}
