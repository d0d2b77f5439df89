using System;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Net.NetworkInformation;

namespace wake_on_lan
{
    /// <summary>
    /// Subclassing gives access to the protected Active property, which UdpClient sets true after
    /// Connect; before that SetClientToBroadcastMode does nothing.
    /// </summary>
    public class WolClass : UdpClient
    {
        public void SetClientToBroadcastMode()
        {
            if (base.Active)
            {
                base.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, 0);
            }
        }
    }


    public static class WakeOnLanHelper
    {
        /// <summary>
        /// Throws on a bad length, and from byte.Parse on non-hex digits, before any socket opens;
        /// failures while sending from an address are swallowed.
        /// </summary>
        public static void WakeUpNew(string macAddress)
        {
            // 1. Format and Validate MAC Address
            macAddress = macAddress.Replace(":", "").Replace("-", "").Replace(" ", "");
            // For example, "AA:BB:CC:DD:EE:FF" becomes "AABBCCDDEEFF"; spaces are removed as well.
            if (macAddress.Length != 12)
            {
                throw new ArgumentException("MAC address must be 12 hex characters.");
            }

            // 2. Build Magic Packet
            // The Magic Packet is: 6 bytes of 255, followed by the Target MAC repeated 16 times.
            byte[] packet = new byte[102];

            // First 6 bytes are 0xFF
            for (int i = 0; i < 6; i++)
            {
                packet[i] = 0xFF;
            }

            // Parse the MAC address into 6 bytes
            byte[] macBytes = new byte[6];
            for (int i = 0; i < 6; i++)
            {
                // Pair i covers characters 2i and 2i+1, so "0A1B2C3D4E5F" gives 0x0A, 0x1B, 0x2C,
                // 0x3D, 0x4E, 0x5F.
                macBytes[i] = byte.Parse(macAddress.Substring(i * 2, 2), System.Globalization.NumberStyles.HexNumber);
            }

            // Repeat the MAC 16 times starting at index 6
            for (int i = 1; i <= 16; i++)
            {
                // Copy i lands at offset i*6, so copy 1 fills bytes 6–11 and copy 16 fills 96–101,
                // ending exactly at the 102-byte buffer's end.
                Array.Copy(macBytes, 0, packet, i * 6, 6);
            }

            // 3. Find all active physical Network Interfaces
            NetworkInterface[] networkInterfaces = NetworkInterface.GetAllNetworkInterfaces();

            foreach (NetworkInterface ni in networkInterfaces)
            {
                // Ignore interfaces that are down or are software loopbacks
                if (ni.OperationalStatus != OperationalStatus.Up || ni.NetworkInterfaceType == NetworkInterfaceType.Loopback)
                {
                    continue;
                }

                // 4. Iterate through IP properties to find the IPv4 address and Subnet Mask
                foreach (UnicastIPAddressInformation ipInfo in ni.GetIPProperties().UnicastAddresses)
                {
                    // Only IPv4 addresses with a known mask can yield a directed broadcast; IPv6
                    // has no broadcast address.
                    if (ipInfo.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork && ipInfo.IPv4Mask != null)
                    {
                        try
                        {
                            // 5. Calculate Subnet Broadcast Address
                            // Formula: IP_Address | (~Subnet_Mask)
                            byte[] ipAddressBytes = ipInfo.Address.GetAddressBytes();
                            byte[] maskBytes = ipInfo.IPv4Mask.GetAddressBytes();
                            byte[] broadcastBytes = new byte[4];

                            for (int i = 0; i < 4; i++)
                            {
                                // Bitwise OR with the inverted mask
                                broadcastBytes[i] = (byte)(ipAddressBytes[i] | ~maskBytes[i]);
                            }

                            IPAddress broadcastAddress = new IPAddress(broadcastBytes);

                            // 6. Send the Packet
                            // Bind the UDP client to the specific adapter's IP so Windows knows which physical pipe to use
                            using (UdpClient client = new UdpClient(new IPEndPoint(ipInfo.Address, 0)))
                            {
                                client.EnableBroadcast = true;

                                // Create endpoints for both Port 9 and Port 7
                                IPEndPoint port9Endpoint = new IPEndPoint(broadcastAddress, 9);
                                IPEndPoint port7Endpoint = new IPEndPoint(broadcastAddress, 7);

                                // Send the packet 3 times (UDP is lossy) to BOTH ports
                                client.Send(packet, packet.Length, port9Endpoint);
                                client.Send(packet, packet.Length, port9Endpoint);
                                client.Send(packet, packet.Length, port9Endpoint);

                                client.Send(packet, packet.Length, port7Endpoint);
                                client.Send(packet, packet.Length, port7Endpoint);
                                client.Send(packet, packet.Length, port7Endpoint);
                            }
                        }
                        catch
                        {
                            // If one interface fails (e.g., strict firewall), continue to the next one
                            continue;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns silently on a wrong length, but non-hex digits, an unparsable
        /// WOL_GUESS_BROADCAST value or a failed send throw to the caller.
        /// </summary>
        public static void WakeUpGuess(string macAddress)
        {
            if (macAddress.Length != 12)
            {
                return;
            }

            var client = new WolClass();
            var broadcast = IPAddress.Parse(Environment.GetEnvironmentVariable("WOL_GUESS_BROADCAST") ?? "192.168.255.255");
            // Connecting fixes the destination, so the later Send calls need no endpoint, and it
            // makes Active true for SetClientToBroadcastMode.
            client.Connect(broadcast, 9);
            client.SetClientToBroadcastMode();
            // Set after SetClientToBroadcastMode, so this is the broadcast setting the socket has
            // when Send runs.
            client.EnableBroadcast = true;
            var packetIndex = 0;
            var packet = new byte[102];

            // WOL packet contains a 6-bytes header and 16 times a 6-bytes sequence containing the MAC address.
            for (var i = 0; i < 6; i++)
            {
                packet[packetIndex++] = 0xFF;
            }

            for (var i = 0; i < 16; i++)
            {
                // Reset on every repetition, so the MAC string is parsed again for each of the 16
                // copies, at character offsets 0, 2, 4, 6, 8 and 10.
                var dataIndex = 0;
                for (var j = 0; j < 6; j++)
                {
                    packet[packetIndex++] = byte.Parse(macAddress.Substring(dataIndex, 2),
                        System.Globalization.NumberStyles.HexNumber);
                    dataIndex += 2;
                }
            }

            client.Send(packet, packet.Length);
            client.Send(packet, packet.Length);
            client.Send(packet, packet.Length);
            client.Close();
        }

        public static void WakeUpAll(string macAddress)
        {
            // Interfaces without IPv4 properties are dropped here, so the GetIPv4Properties call
            // below does not return null.
            var networkInterfaces = NetworkInterface.GetAllNetworkInterfaces().Where(ni => ni.OperationalStatus == OperationalStatus.Up &&
                                                                                      ni.SupportsMulticast &&
                                                                                      ni.NetworkInterfaceType != NetworkInterfaceType.Loopback &&
                                                                                      ni.GetIPProperties().GetIPv4Properties() != null);

            foreach (NetworkInterface n in networkInterfaces)
            {
                var ipv4InterfaceProperties = n.GetIPProperties().GetIPv4Properties();
                var index = ipv4InterfaceProperties.Index;
                // A second loopback check, this time by IPv4 interface index rather than by
                // interface type.
                if (NetworkInterface.LoopbackInterfaceIndex == index)
                {
                    continue;
                }
                foreach (UnicastIPAddressInformation ipPrefix in n.GetIPProperties().UnicastAddresses)
                {
                    if (ipPrefix.Address.AddressFamily == AddressFamily.InterNetwork)
                    {

                        // Any failure for one address, including a non-hex digit in the MAC, is
                        // discarded and the loop moves on to the next address.
                        try
                        {
                            // Binds to this IPv4 address, given in its numeric form, on port 0, so
                            // the datagram leaves through this adapter.
                            var client = new UdpClient(new IPEndPoint(ipPrefix.Address.Address, 0));
                            client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.Broadcast, 1);
                            // DontRoute asks the stack to send directly on the attached network
                            // instead of through a gateway.
                            client.Client.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket, System.Net.Sockets.SocketOptionName.DontRoute, 1);
                            client.Connect(IPAddress.Broadcast, 9);
                            client.EnableBroadcast = true;
                            var packetIndex = 0;
                            var packet = new byte[102];

                            // WOL packet contains a 6-bytes header and 16 times a 6-bytes sequence containing the MAC address.
                            for (var i = 0; i < 6; i++)
                            {
                                packet[packetIndex++] = 0xFF;
                            }

                            for (var i = 0; i < 16; i++)
                            {
                                var dataIndex = 0;
                                for (var j = 0; j < 6; j++)
                                {
                                    packet[packetIndex++] = byte.Parse(macAddress.Substring(dataIndex, 2),
                                        System.Globalization.NumberStyles.HexNumber);
                                    dataIndex += 2;
                                }
                            }

                            client.Send(packet, packet.Length);
                            client.Send(packet, packet.Length);
                            client.Send(packet, packet.Length);
                            client.Close();
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

        }

        public static void WakeUp(string macAddress)
        {
            if (macAddress.Length != 12)
            {
                return;
            }

            var client = new WolClass();
            client.Connect(IPAddress.Broadcast, 9);
            client.SetClientToBroadcastMode();
            client.EnableBroadcast = true;
            var packetIndex = 0;
            var packet = new byte[102];

            // WOL packet contains a 6-bytes header and 16 times a 6-bytes sequence containing the MAC address.
            for (var i = 0; i < 6; i++)
            {
                packet[packetIndex++] = 0xFF;
            }

            for (var i = 0; i < 16; i++)
            {
                var dataIndex = 0;
                for (var j = 0; j < 6; j++)
                {
                    packet[packetIndex++] = byte.Parse(macAddress.Substring(dataIndex, 2),
                        System.Globalization.NumberStyles.HexNumber);
                    dataIndex += 2;
                }
            }

            client.Send(packet, packet.Length);
            client.Send(packet, packet.Length);
            client.Send(packet, packet.Length);
            client.Close();

        }
    }
}
