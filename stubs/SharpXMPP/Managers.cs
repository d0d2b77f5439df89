// Stand-in for the SharpXMPP library, which no registry serves: the roster (RFC 6121) and the
// bookmarks (XEP-0048, in private XML storage, XEP-0049), asked for once signed in when autoAsk is set.
using System.Xml.Linq;

namespace SharpXMPP.XMPP.Client.Roster
{
    public class RosterManager
    {
        private static readonly XNamespace Ns = "jabber:iq:roster";

        public RosterManager(XmppTcpConnection connection, bool autoAsk)
        {
            // A roster push is acknowledged (RFC 6121, part 2.1.6).
            connection.Iq += (sender, iq) =>
            {
                if ((string)iq.Attribute("type") == "set" && iq.Element(Ns + "query") != null)
                {
                    connection.Send(new XElement(XmppTcpConnection.Client + "iq", new XAttribute("type", "result"),
                        new XAttribute("id", (string)iq.Attribute("id"))));
                }
            };
            if (autoAsk)
            {
                connection.SignedIn += (sender, args) => connection.Send(
                    new XElement(XmppTcpConnection.Client + "iq", new XAttribute("type", "get"),
                        new XAttribute("id", connection.NextId()), new XElement(Ns + "query")));
            }
        }
    }
}

namespace SharpXMPP.XMPP.Client.MUC.Bookmarks
{
    public class BookmarksManager
    {
        public BookmarksManager(XmppTcpConnection connection, bool autoAsk)
        {
            if (autoAsk)
            {
                connection.SignedIn += (sender, args) => connection.Send(
                    new XElement(XmppTcpConnection.Client + "iq", new XAttribute("type", "get"),
                        new XAttribute("id", connection.NextId()),
                        new XElement(XNamespace.Get("jabber:iq:private") + "query",
                            new XElement(XNamespace.Get("storage:bookmarks") + "storage"))));
            }
        }
    }
}
