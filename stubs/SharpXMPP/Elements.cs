// Stand-in for the SharpXMPP library, which no registry serves: the stanzas of RFC 6120 that the pipe sends and reads.
using System.Xml.Linq;
using SharpXMPP.XMPP.Client.Capabities;

namespace SharpXMPP.XMPP.Client.Elements
{
    public class XMPPMessage : XElement
    {
        public XMPPMessage() : base(XmppTcpConnection.Client + "message", new XAttribute("type", "chat"))
        {
        }

        public XMPPMessage(XElement other) : base(other)
        {
        }

        public string From
        {
            get { return (string)Attribute("from"); }
        }

        public string To
        {
            get { return (string)Attribute("to"); }
            set { SetAttributeValue("to", value); }
        }

        public string Text
        {
            get { return (string)Element(XmppTcpConnection.Client + "body"); }
            set { SetElementValue(XmppTcpConnection.Client + "body", value); }
        }
    }

    public class XMPPPresence : XElement
    {
        public XMPPPresence(CapabilitiesManager capabilities) : base(XmppTcpConnection.Client + "presence",
            new XElement(XNamespace.Get("http://jabber.org/protocol/caps") + "c",
                new XAttribute("hash", "sha-1"),
                new XAttribute("node", capabilities.Node),
                new XAttribute("ver", capabilities.OurHash)))
        {
        }
    }
}
