using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;
using SharpXMPP;
using SharpXMPP.XMPP.Client.Elements;
using Xunit;

namespace Tests
{
    // DRASANORSecureTunnel in console mode, under the test command's Xvfb and Prosody.
    public class TunnelTests
    {
        private static readonly string Log = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) +
                                             "\\RemoteToPC\\logs\\rescuetunnel.txt";

        private static long LogLength()
        {
            return File.Exists(Log) ? new FileInfo(Log).Length : 0;
        }

        // Waits until the log, from the given offset on, holds the text the given number of times.
        private static void WaitForLog(long from, string text, int times = 1)
        {
            for (int i = 0; i < 200; i++)
            {
                if (File.Exists(Log))  // a log not written yet is an empty one
                {
                    using (var stream = new FileStream(Log, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                    {
                        stream.Seek(from, SeekOrigin.Begin);
                        string tail = new StreamReader(stream).ReadToEnd();
                        if (tail.Split(new[] { text }, StringSplitOptions.None).Length > times)
                        {
                            return;
                        }
                    }
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("log never showed " + text);
        }

        private static Process StartTunnel(string password)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey("Software\\lannofen"))
            {
                key.SetValue("user_id", "bob@localhost");
                key.SetValue("user_pass", password);
            }
            return Programs.Start("BralaTix.exe", "console");
        }

        private static void Stop(Process tunnel, long from)
        {
            tunnel.StandardInput.WriteLine();
            Assert.True(tunnel.WaitForExit(30000));
            WaitForLog(from, "Cleanup complete");
            Assert.Equal(1, Programs.Exec("pgrep", "-f \"SignalPipe.exe|rtcPipe.exe\""));
        }

        private static JObject Receive(UdpClient udp)
        {
            var result = udp.ReceiveAsync();
            Assert.True(result.Wait(20000), "nothing on UDP 3030");
            return JObject.Parse(Encoding.UTF8.GetString(result.Result.Buffer));
        }

        [Fact]
        public void TunnelRelaysBetweenPeerPipeAndMonitoringRecoversAndStops()
        {
            var received = new BlockingCollection<XMPPMessage>();
            XmppTcpConnection alice = SignalPipeTests.Peer(received);
            long from = LogLength();
            using (var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, 3030)))
            using (Process tunnel = StartTunnel("bobpass"))
            {
                WaitForLog(from, "XmppConnected");

                alice.Send(new XMPPMessage { To = "bob@localhost", Text = "{\"ipc_type\":2,\"event\":5}" });
                JObject monitoring = Receive(udp);
                Assert.Equal("alice", (string)monitoring["remote_jid"]);
                Assert.Equal(5, (int)monitoring["event"]);

                // A line the RTC side prints that is no JSON object is dropped; the tunnel goes on.
                alice.Send(new XMPPMessage { To = "bob@localhost", Text = "[1]" });
                WaitForLog(from, "relaying JVP->RTC:[1]");

                XMPPMessage answer;
                foreach (string signalling in new[] { "{\"ipc_type\":0,\"sdp\":\"x\"}", "{\"no_type\":1}" })
                {
                    alice.Send(new XMPPMessage { To = "bob@localhost", Text = signalling });
                    Assert.True(received.TryTake(out answer, 20000));
                    Assert.Equal(signalling, answer.Text);
                }

                alice.Send(new XMPPMessage { To = "bob@localhost", Text = "{\"ipc_type\":3,\"rtt\":20}" });
                WaitForLog(from, "received stats");
                alice.Send(new XMPPMessage { To = "bob@localhost", Text = "permission_error roster denied" });
                JObject debug = Receive(udp);
                Assert.Equal(2, (int)debug["event"]);
                Assert.Equal("permission_error roster denied", (string)debug["message"]);

                Programs.Exec("pkill", "-f SignalPipe.exe");
                WaitForLog(from, "PipeProcess was dead. Restarting.");
                WaitForLog(from, "XmppConnected", 2);

                Stop(tunnel, from);
            }
            alice.Close();
        }

        [Fact]
        public void RefusedLoginPutsTheTunnelInError()
        {
            long from = LogLength();
            using (Process tunnel = StartTunnel("wrong"))
            {
                WaitForLog(from, "XMPP stream error: not-authorized");
                WaitForLog(from, "|Error");
                Stop(tunnel, from);
            }
        }
    }
}
