/*
 * Reads total CPU load on Windows and reports it as a monitoring check. Main parses optional -w
 * and -c thresholds into static fields, then GetCpuLoad tries the Processor performance counter
 * and falls back to a WMI query. Whichever source succeeds calls SetStatus to map the load to a
 * status and stores the printed text in _cpuLoad. Thresholds must be parsed before GetCpuLoad
 * runs, since SetStatus reads them.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Cryptography;
using System.Management;
using System.Threading;
using System.Diagnostics;

// usage:
// cpu-load-windows.exe -w <cpu warning level> -c <cpu critical level>
// default warning level, 80:
//     cpu-load-windows.exe
//     cpu-load-windows.exe -c <cpu critical level>
// default critical level, 90:
//     cpu-load-windows.exe -w <cpu warning level>
// both levels given, in either order:
//     cpu-load-windows.exe -c <cpu critical level> -w <cpu warning level>
//     cpu-load-windows.exe -w <cpu warning level> -c <cpu critical level>
//
// output (written to standard output):
//  on status OK:
//     cpu_load_sec	30
//  on status WARNING:
//     cpu_load_sec	80
//  on status CRITICAL:
//     cpu_load_sec	98
//
// exit codes:
//  0: OK
//  1: WARNING
//  2: CRITICAL
//  3: neither the performance counter nor WMI could be read


namespace cpu_load_windows
{
    internal static class CpuMetric
    {
        /// <summary>
        /// Text printed after the tab, either the raw reading from whichever source succeeded or -1
        /// when both fail.
        /// </summary>
        private static string _cpuLoad;
        
        /// <summary>
        /// Doubles as the process exit code: 0 to 2 from SetStatus, or 3 from GetCpuLoad.
        /// </summary>
        private static int _status;
        private static int _warningLevel = 80;
        private static int _criticalLevel = 90;

        private static string Sys()
        {
            return "desktop";
        }

        /// <summary>
        /// The WMI query runs only when the counter path returns false, and each successful path
        /// sets both fields itself.
        /// </summary>
        private static void GetCpuLoad()
        {
            if (CpuLoadPerfCount())
            {
                return;
            }
            if (CpuLoadWmi())
            {
                return;
            }

            _cpuLoad = "-1";
            _status = 3;
        }

        private static bool CpuLoadWmi()
        {
            try
            {
                const string searcherPath = @"root\CIMV2";
                const string searcherQuery = @"" +
                                             "SELECT PercentProcessorTime FROM " +
                                             "Win32_PerfFormattedData_PerfOS_Processor " +
                                             "WHERE Name='_Total'";

                var searcher = new ManagementObjectSearcher(searcherPath, searcherQuery);
                var queryCollection = searcher.Get().Cast<ManagementObject>();

                // First throws on an empty result, and the catch turns that or any conversion
                // error into false so GetCpuLoad can fall through.
                var n = queryCollection.First();
                object percentProcessorTime = n.Properties["PercentProcessorTime"].Value;
                int cpuLoad = Convert.ToInt32(percentProcessorTime);

                SetStatus(cpuLoad);

                _cpuLoad = Convert.ToString(percentProcessorTime, CultureInfo.InvariantCulture);

                return true;
            }
            catch
            {
                // ignored
            }
            return false;
        }

        private static bool CpuLoadPerfCount()
        {
            if (!PerformanceCounterCategory.Exists("Processor"))
            {
                return false;
            }
            if (!PerformanceCounterCategory.CounterExists("% Processor Time", "Processor"))
            {
                return false;
            }
            try
            {
                var processorTime =
                    new PerformanceCounter(
                        "Processor",
                        "% Processor Time",
                        "_Total");

                // The first NextValue of a rate counter returns 0 because it needs two samples;
                // the one-second sleep gives the second call an interval to measure.
                processorTime.NextValue();
                Thread.Sleep(1000);
                var cpuLoad = processorTime.NextValue();
                // Rounding up means 79.2 counts as 80 and reaches the default warning level, while
                // the printed value keeps the unrounded float.
                SetStatus((int) Math.Ceiling(cpuLoad));

                _cpuLoad = cpuLoad.ToString(CultureInfo.InvariantCulture);

                return true;

            }
            catch
            {
                // ignored
            }
            return false;
        }

        /// <summary>
        /// With the defaults, 79 gives 0, 80 and 89 give 1, and 90 gives 2; if warning is not below
        /// critical, every load at or above warning gives 2.
        /// </summary>
        private static void SetStatus(int cpuload)
        {
            if (cpuload < _warningLevel)
            {
                _status = 0;
            }
            else if (_warningLevel <= cpuload && cpuload < _criticalLevel)
            {
                _status = 1;
            }
            else
            {
                _status = 2;
            }
        }

        private static bool WarningSwitch(string w)
        {
            return w == "-w";
        }
        private static bool CriticalSwitch(string c)
        {
            return c == "-c";
        }

        private static int Main(string[] args)
        {
            // A lone argument is ignored, because a switch needs a value after it.
            if (args.Length > 1)
            {
                // FindIndex returns -1 when the switch is absent, so adding one yields 0 and skips
                // parsing; otherwise it points at the value following the switch.
                var wi = Array.FindIndex(args, 0, WarningSwitch) + 1;
                if (wi > 0)
                {
                    _warningLevel = Convert.ToInt32(args[wi]);
                }
                var ci = Array.FindIndex(args, 0, CriticalSwitch) + 1;
                if (ci > 0)
                {
                    _criticalLevel = Convert.ToInt32(args[ci]);
                }
            }
            GetCpuLoad();
            // Write emits no trailing newline.
            Console.Write("cpu_load_sec\t" + _cpuLoad);
            return _status;
        }
    }
}
