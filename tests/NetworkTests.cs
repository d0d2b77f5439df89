using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Win32;
using Xunit;

namespace Tests
{
    // Inside the test command's namespace: tests/hosts maps the tool's names to 127.0.0.1, Prosody listens on 5222,
    // coturn on 3478 and 80; WOL_GUESS_BROADCAST points wake-on-lan at the veth pair.
    public class NetworkTests
    {
        [Fact]
        public void ConnectivityToolPassesWithEverythingReachable()
        {
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\WOW6432Node\LannoFen\monitor\client"))
            {
                key.SetValue("version", "9.8.7");
            }

            string output = Programs.Run("ConnectivityTestDRASANOR.exe", "").Item1;

            Assert.Contains("DRASANOR Version: 9.8.7", output);
            Assert.Equal(5, Regex.Matches(output, "✓ Resolved").Count);
            Assert.Equal(4, Regex.Matches(output, "is accessible").Count);
            Assert.True(Regex.Matches(output, @"UDP reflexive addr: 127\.0\.0\.1:").Count >= 2);
            Assert.Contains("All tests passed successfully!", output);
        }

        [Fact]
        public void ConnectivityToolTestsTheFallbackWithNothingReachable()
        {
            string output = Programs.RunCommand("unshare",
                "--net sh -c \"ip link set lo up && exec mono ConnectivityTestDRASANOR.exe\"").Item1;

            Assert.Contains("No primary servers reachable. Testing fallback...", output);
            Assert.Contains("✗ Outbound port (fallback test) is NOT accessible!", output);
            Assert.Contains("5 test(s) failed.", output);
        }

        [Fact]
        public void WakeOnLanSendsTheMagicPacketAndRefusesABadMac()
        {
            using (var listener = new UdpClient(new IPEndPoint(IPAddress.Any, 9)))
            using (var port7 = new UdpClient(new IPEndPoint(IPAddress.Any, 7)))
            {
                var bad = Programs.Run("wake-on-lan.exe", "x AA:BB:CC:DD:EE");
                Assert.Equal(Tuple.Create("magic_packet_sent\t3", 3), bad);
                Assert.False(listener.ReceiveAsync().Wait(1000));

                var good = Programs.Run("wake-on-lan.exe", "x AA:BB:CC:DD:EE:FF");
                Assert.Equal(Tuple.Create("magic_packet_sent\t0", 0), good);
                var packet = listener.ReceiveAsync();
                Assert.True(packet.Wait(5000));
                byte[] mac = { 0xAA, 0xBB, 0xCC, 0xDD, 0xEE, 0xFF };
                byte[] expected = Enumerable.Repeat((byte)0xFF, 6).Concat(Enumerable.Repeat(mac, 16).SelectMany(m => m)).ToArray();
                Assert.Equal(expected, packet.Result.Buffer);
                packet = port7.ReceiveAsync();  // only WakeUpNew sends on port 7
                Assert.True(packet.Wait(5000));
                Assert.Equal(expected, packet.Result.Buffer);
            }
        }
    }
}
