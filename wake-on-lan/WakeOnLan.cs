/*
 * Reads a MAC address from the command line, tries four Wake-on-LAN senders on it in turn, prints
 * a tab-separated result line and returns the same status number as the exit code.
 */
namespace wake_on_lan
{
    using System;

    public enum StatusCode
    {
        OK,
        WARNING,
        CRITICAL,
        UNKNOWN,
    }

    static class WakeOnLan
    {
        /// <summary>
        /// Removes colons, then hyphens, stopping once 12 characters remain; hex digits are not
        /// checked here.
        /// </summary>
        static string ParseMac(string mac)
        {
            if (mac.Length == 12)
            {
                return mac;
            }
            mac = mac.Replace(":", string.Empty);
            if (mac.Length == 12)
            {
                return mac;
            }
            mac = mac.Replace("-", string.Empty);
            return mac;
        }

        static int Main(string[] args)
        {
            StatusCode code = StatusCode.UNKNOWN;

            if (args != null && args.Length > 1)
            {
                // Exactly two arguments are accepted; args[0] is not read and the MAC comes from
                // args[1].
                if (args.Length == 2)
                {
                    string mac = ParseMac(args[1]);
                    if (mac.Length == 12)
                    {
                        // CRITICAL stays if any sender throws, and senders after the failing one
                        // are skipped.
                        code = StatusCode.CRITICAL;
                        try
                        {
                            WakeOnLanHelper.WakeUpNew(mac);
                            WakeOnLanHelper.WakeUp(mac);
                            WakeOnLanHelper.WakeUpGuess(mac);
                            WakeOnLanHelper.WakeUpAll(mac);
                            code = StatusCode.OK;
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }

            // Enum values count from zero, so OK prints 0, CRITICAL 2 and UNKNOWN 3.
            Console.Write($"magic_packet_sent\t{(int)code}");
            return (int) code;
        }
    }
}
