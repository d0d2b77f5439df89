/*
 * Sets up an XMPP client over TCP that advertises service-discovery features and attaches bookmark
 * and roster managers to the connection. The constructor builds one capabilities manager, exposes
 * it through a public property, and subscribes to SignedIn. If autoPresence is true, the client
 * sends a presence stanza carrying those capabilities after it signs in. The port defaults to 5222
 * and SetPort can change it.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using NLog;
using SharpXMPP;
using SharpXMPP.XMPP;
using SharpXMPP.XMPP.Client.Capabities;
using SharpXMPP.XMPP.Client.Elements;
using SharpXMPP.XMPP.Client.MUC.Bookmarks;
using SharpXMPP.XMPP.Client.Roster;
using SharpXMPP.XMPP.Client.Disco.Elements;



namespace DotNetXmppPipe
{
    class CustomXMPPClient : XmppTcpConnection
    {
        public CustomXMPPClient(JID jid, string password, Boolean autoPresence=true) : base("jabber:client", jid, password)
        {
            Capabilities.Node = "http://pipe-client.example/jsox3";

            Capabilities = new CapabilitiesManager()
            {
                Identity = new Identity()
                {
                    Category = "client",
                    IdentityType = "desktop",
                    IdentityName = "SharpXMPP",
                },
                Node="http://pipe-client.example/jsox",
                Features = new List<string>(new string[] {
                    "http://jabber.org/protocol/disco#info",
                    "http://jabber.org/protocol/disco#items"
                })
            };
            // Both properties now reference the same instance, so the node rewrite made on sign-in
            // is visible through either.
            this.CapabilitiesManager = this.Capabilities;
            // The handler captures autoPresence, so the choice made at construction applies to
            // every later sign-in.
            this.SignedIn += (sender, args) =>
            {
                if (autoPresence)
                {
                    // The node is changed just before the presence is built, so the presence is
                    // sent with this node value.
                    Capabilities.Node = "http://pipe-client.example/jsoxr";
                    var presence = new XMPPPresence(Capabilities);
                    
                    Send(presence);
                }
            };

            // Both managers get this connection and the same autoPresence flag the sign-in handler
            // uses.
            BookmarkManager = new BookmarksManager(this, autoPresence);
            RosterManager = new RosterManager(this, autoPresence);
        }

        public CapabilitiesManager CapabilitiesManager { get; set; }

        /// <summary>
        /// 5222 is the standard XMPP client-to-server port.
        /// </summary>
        protected override int TcpPort { get; set; } = 5222;

        public BookmarksManager BookmarkManager { get; private set; }

        public RosterManager RosterManager { get; private set; }

        public void SetPort(int port)
        {
            this.TcpPort = port;
        }
    }
}
