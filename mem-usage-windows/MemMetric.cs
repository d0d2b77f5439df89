/*
 * Measures used physical memory as a percentage, grades it against warning and critical thresholds
 * and returns the StatusCode value as exit code. Main reads optional -w and -c values, then
 * samples memory twice: once for grading, once for the printed metric line.
 */
using System;
using System.Globalization;

namespace mem_usage_windows
{
    static class MemMetric
    {
        private static bool WarningSwitch(string w)
        {

            if (w == "-w")
            {
                
                return true;
            }
            else
            {
                return false;
            }
        }

        private static bool CriticalSwitch(string c)
        {
            if (c == "-c")
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        private static float Memusage()
        {
            long physical = PerformanceInfo.GetPhysicalAvailableMemoryInMiB();
            long total = PerformanceInfo.GetTotalMemoryInMiB();
            // E.g. 2048 MiB available of 8192 gives 25, so Memusage returns 75.
            float f = (float) physical / total * 100;
            return 100 - f;
            
        }

        private static int Status(float memusageFloat, int warning, int critical)
        {
            // Rounding up means 79.2 becomes 80, which already counts as WARNING with the default
            // thresholds.
            int memusageInt = (int) Math.Ceiling(memusageFloat);
            
            if (memusageInt < warning)
            {
                return (int) StatusCode.OK;
            }
            else if ((memusageInt >= warning) && (memusageInt < critical))
            {
                return (int) StatusCode.WARNING;
            }
            else
            {
                return (int) StatusCode.CRITICAL;
            }
        }

        static int Main(string[] args)
        {
            
            int warning = 80;
            int critical = 90;

            if (args.Length > 1)
            {
                // FindIndex gives -1 when the switch is absent, so the +1 yields 0 and the check
                // skips it; a switch given last has no value and is ignored.
                int warningArg = Array.FindIndex(args, 0, WarningSwitch) + 1;
                if (warningArg > 0 && warningArg < args.Length)
                {
                    // Convert.ToInt32 throws on a non-numeric value.
                    warning = Convert.ToInt32(args[warningArg]);
                }
                int criticalArg = Array.FindIndex(args, 0, CriticalSwitch) + 1;
                if (criticalArg > 0 && criticalArg < args.Length)
                {
                    critical = Convert.ToInt32(args[criticalArg]);
                }
            }
            int status = Status(Memusage(), warning, critical);
            Console.Write("mem_usage_sec\t" + Memusage().ToString(CultureInfo.InvariantCulture));
            return status;
            
        }
    }
}
