/*
 * Measures how full the C: drive is, prints a tab-separated "disk_usage" line with the unrounded
 * percentage, and returns a StatusCode value as the exit code. Main reads optional -w and -c
 * thresholds, and Status compares the rounded-up usage from Diskusage against them.
 */
using System;
using System.IO;
using System.Linq;

namespace disk_usage_windows
{
    public enum StatusCode
    {
        OK = 0,
        WARNING = 1,
        CRITICAL = 2,
        UNKNOWN = 3
    }

    static class DiskMetric
    {
        /// <summary>
        /// Converts the given date value to epoch time.
        /// http://stackoverflow.com/questions/7966204/how-do-i-get-unix-timestamp-from-iso-8601-format-date-string-using-c-sharp
        /// </summary>        
        private static long ToUnixTime(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Subtracting the Unix epoch gives elapsed seconds, and Convert.ToInt64 rounds any
            // fractional second to the nearest whole number.
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        /// <summary>
        /// Returns epoch time. (e.g. "1330346092")
        /// </summary>
        private static string Timestamp()
        {
            return ToUnixTime(DateTime.UtcNow).ToString();
        }

        private static string Sys() { return "desktop"; }

        /// <summary>
        /// Checks if this is warning switch (-w)
        /// </summary>
        private static bool WarningSwitch(string w)
        {
            if (w == "-w") { return true; }
            return false;
        }

        /// <summary>
        /// Checks if this is critical switch (-c)
        /// </summary>
        private static bool CriticalSwitch(string c)
        {
            if (c == "-c") { return true; }
            return false;
        }

        /// <summary>
        /// Gets the diskusage in percentage at C drive.
        /// http://www.csharp-examples.net/drive-details/
        /// </summary>        
        private static float Diskusage()
        {
            DriveInfo diskInfo = new DriveInfo(@"C:\");
            if (diskInfo.IsReady == true)
            {
                // Used bytes divided by total bytes, times 100; for example, 500 GB total with 125
                // GB free gives 75.0.
                return (diskInfo.TotalSize - diskInfo.TotalFreeSpace) * 100.0f / diskInfo.TotalSize;
            }
            // An unready drive yields -1, which Status rounds to -1 and reports as OK against any
            // nonnegative warning threshold.
            return -1;
        }

        private static int Status(float diskusageFloat, int warning, int critical)
        {
            // Rounding up means 79.1 counts as 80, which reaches the default warning of 80 and
            // returns WARNING.
            int diskusageInt = (int)Math.Ceiling(diskusageFloat);
            if (diskusageInt < warning) { return (int)StatusCode.OK; }
            if (diskusageInt < critical) { return (int)StatusCode.WARNING; }
            return (int)StatusCode.CRITICAL;
        }

        static int Main(string[] args)
        {
            int warning = 80;
            int critical = 90;

            if (args.Length > 1)
            {
                // The search starts at index 1, so a switch in the first argument is ignored;
                // adding 1 turns a miss (-1) into 0 and a hit into the index of the value after
                // the switch.
                int wIndex = Array.FindIndex(args, 1, DiskMetric.WarningSwitch) + 1;
                if (wIndex > 0) { warning = Convert.ToInt32(args[wIndex]); }

                int cIndex = Array.FindIndex(args, 1, DiskMetric.CriticalSwitch) + 1;
                if (cIndex > 0) { critical = Convert.ToInt32(args[cIndex]); }
            }

            int status = DiskMetric.Status(DiskMetric.Diskusage(), warning, critical);
            Console.Write("disk_usage" + "\t" + DiskMetric.Diskusage().ToString(System.Globalization.CultureInfo.InvariantCulture));

            return status;
        }
    }
}
