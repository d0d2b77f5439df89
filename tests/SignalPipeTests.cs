using System;
using System.Collections.Concurrent;
using System.Xml.Linq;
using DotNetXmppPipe;
using DotNetXmppPipe.SystemMetrics;
using SharpXMPP;
using SharpXMPP.XMPP;
using SharpXMPP.XMPP.Client.Elements;
using Xunit;

namespace Tests
{
    // Needs the test command's Prosody on 127.0.0.1:5222 with users bob and alice.
    public class SignalPipeTests
    {
        public static XmppTcpConnection Peer(BlockingCollection<XMPPMessage> received)
        {
            var alice = new XmppTcpConnection("jabber:client", new JID("alice@localhost/peer"), "alicepass");
            alice.Message += (sender, message) => received.Add(message);
            alice.Connect();
            return alice;
        }

        [Fact]
        public void SignalPipeLogsInAndPassesMessagesBothWays()
        {
            var received = new BlockingCollection<XMPPMessage>();
            XmppTcpConnection alice = Peer(received);
            using (var pipe = Programs.Start("SignalPipe.exe", "bob@localhost bobpass"))
            {
                Assert.Equal("Logging in", Programs.ReadLine(pipe));
                Assert.Equal("Logged in as bob@localhost", Programs.ReadLine(pipe));

                alice.Send(new XMPPMessage { To = "bob@localhost", Text = "{\"ipc_type\":0}" });
                Assert.Equal("peerJid alice@localhost/peer", Programs.ReadLine(pipe));
                Assert.Equal("{\"ipc_type\":0}", Programs.ReadLine(pipe));

                pipe.StandardInput.WriteLine("not for the peer");
                pipe.StandardInput.WriteLine("[\"answer\"]");
                XMPPMessage answer;
                Assert.True(received.TryTake(out answer, 20000));
                Assert.Equal("[\"answer\"]", answer.Text);
                Assert.StartsWith("bob@localhost/", answer.From);

                pipe.StandardInput.WriteLine("exit");
                Assert.Equal("Logged out", Programs.ReadLine(pipe));
                Assert.True(pipe.WaitForExit(20000));
                Assert.Equal(0, pipe.ExitCode);
            }
            alice.Close();
        }

        [Fact]
        public void WrongPasswordEndsInStreamError()
        {
            var run = Programs.Run("SignalPipe.exe", "bob@localhost wrong");
            Assert.Contains("XMPP stream error: not-authorized", run.Item1);
            Assert.NotEqual(0, run.Item2);
        }

        [Fact]
        public void SystemMetricsXmlHoldsEveryPart()
        {
            var network = new NetworkInfo();
            network.NetworkCards.Add(new NetworkCard { Name = "eth0", MacAddress = "AA:BB:CC:DD:EE:FF", IPAddress = "127.0.0.1", Status = "Up" });
            var services = new ServiceList();
            services.Services.Add(new ServiceInfo { Name = "DRASANORSecureTunnel", Pid = 42, Status = "Running" });
            var disks = new SystemDiskInfo();
            disks.Disks.Add(new SystemDiskInfo.DiskDevice { DriveLetter = "C:", TotalSpaceMB = 1000, FreeSpaceMB = 400 });
            var processes = new SystemProcessInfo();
            processes.Processes.Add(new SystemProcessInfo.ProcessInfo { PID = 7, Name = "explorer", MemoryUsage = 2048 });
            var metrics = new SystemMetricsEventArgs
            {
                CpuUsage = 12.5F,
                TotalMemoryMB = 8192,
                UsedMemoryMB = 4096,
                HardwareInfo = new HardwareInfo { Vendor = "LannoFen", MemoryAmount = 8192 },
                EndUserInfo = new EndUserInfo { LastLoggedInUser = "bob", LastBootTime = new DateTime(2026, 12, 1, 8, 0, 0, DateTimeKind.Utc) },
                NetworkInfo = network,
                ServiceList = services,
                SystemDiskInfo = disks,
                SystemProcessInfo = processes,
                WindowsUpdateStatus = new WindowsUpdateStatus { UpdatesAvailable = true, StatusMessage = "pending" }
            };

            XElement xml = metrics.ToXML();

            Assert.Equal("12.5", xml.Element("CpuUsage").Value);
            Assert.Equal("4096", xml.Element("UsedMemoryMB").Value);
            Assert.Equal("LannoFen", xml.Element("HardwareInfo").Element("Vendor").Value);
            Assert.Equal("2026-12-01T08:00:00.0000000Z", xml.Element("EndUserInfo").Element("LastBootTime").Value);
            Assert.Equal("AA:BB:CC:DD:EE:FF", xml.Element("NetworkInfo").Element("NetworkCard").Element("MacAddress").Value);
            Assert.Equal("42", xml.Element("ServiceList").Element("ServiceInfo").Element("PID").Value);
            Assert.Equal("400", xml.Element("SystemDiskInfo").Element("DiskInfo").Element("FreeSpaceMB").Value);
            Assert.Equal("explorer", xml.Element("SystemProcessInfo").Element("Process").Element("Name").Value);
            Assert.Equal("true", xml.Element("WindowsUpdateStatus").Element("UpdatesAvailable").Value);
        }
    }
}
