using System;
using SharpXMPP.XMPP;
using SharpXMPP.XMPP.Client.Elements;

namespace DotNetXmppPipe
{
    // SignalPipe.exe <jid> <password>: the XMPP pipe that DRASANORSecureTunnel starts and whose output it reads.
    static class Program
    {
        static int Main(string[] args)
        {
            Console.WriteLine("Logging in");
            var client = new CustomXMPPClient(new JID(args[0]), args[1]);
            string peer = null;
            var output = new object();
            client.SignedIn += (sender, e) => Console.WriteLine("Logged in as " + client.Jid.BareJid);
            client.Message += (sender, message) =>
            {
                if (message.Text == null)
                {
                    return;
                }
                lock (output)
                {
                    peer = message.From;
                    Console.WriteLine("peerJid " + message.From);
                    Console.WriteLine(message.Text);
                }
            };
            client.ConnectionFailed += (sender, reason) =>
            {
                Console.WriteLine("XMPP stream error: " + reason);
                Environment.Exit(1);
            };
            try
            {
                client.Connect();
            }
            catch (Exception e)
            {
                Console.WriteLine("XMPP stream error: " + e.Message);
                return 1;
            }

            string line;
            while ((line = Console.ReadLine()) != null && line != "exit")
            {
                if ((line.StartsWith("{") || line.StartsWith("[")) && peer != null)
                {
                    client.Send(new XMPPMessage { To = peer, Text = line });
                }
            }
            client.Close();
            Console.WriteLine("Logged out");
            return 0;
        }
    }
}
