// Stand-in for the SharpXMPP library, which no registry serves: the roster (RFC 6121) and the
// bookmarks (XEP-0048, in private XML storage, XEP-0049), asked for once signed in when autoAsk is set.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace SharpXMPP.XMPP.Client.Roster
{
    public class RosterManager
    {
        private static readonly XNamespace Ns = "jabber:iq:roster";

        public RosterManager(XmppTcpConnection connection, bool autoAsk)
        {
            connection.Iq += (sender, iq) =>
            {
                XElement query = iq.Element(Ns + "query");
                if (query == null)
                {
                    return;
                }
                foreach (XElement item in query.Elements(Ns + "item"))
                {
                    Roster.Remove((string)item.Attribute("jid"));
                    if ((string)item.Attribute("subscription") != "remove")
                    {
                        Roster.Add((string)item.Attribute("jid"));
                    }
                }
                if ((string)iq.Attribute("type") == "set")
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

        public List<string> Roster { get; } = new List<string>();
    }
}

namespace SharpXMPP.XMPP.Client.MUC.Bookmarks
{
    public class BookmarksManager
    {
        private static readonly XNamespace Private = "jabber:iq:private";
        private static readonly XNamespace Storage = "storage:bookmarks";

        public BookmarksManager(XmppTcpConnection connection, bool autoAsk)
        {
            connection.Iq += (sender, iq) =>
            {
                XElement storage = iq.Element(Private + "query")?.Element(Storage + "storage");
                if (storage != null)
                {
                    Rooms = storage.Elements(Storage + "conference").Select(c => (string)c.Attribute("jid")).ToList();
                }
            };
            if (autoAsk)
            {
                connection.SignedIn += (sender, args) => connection.Send(
                    new XElement(XmppTcpConnection.Client + "iq", new XAttribute("type", "get"),
                        new XAttribute("id", connection.NextId()),
                        new XElement(Private + "query", new XElement(Storage + "storage"))));
            }
        }

        public List<string> Rooms { get; private set; } = new List<string>();
    }
}
