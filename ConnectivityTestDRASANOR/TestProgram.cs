using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.ServiceProcess;
using Microsoft.Win32;

namespace ConnectivityTestDRASANOR
{
    // ─────────────────────────────────────────────────────────────────────────────
    //  Shared helpers
    // ─────────────────────────────────────────────────────────────────────────────

    class TcpTestConfig
    {
        public string Name { get; }
        public string Host { get; }
        public int Port { get; }
        public string Description { get; }
        /// <summary>If true, only run this test when all primary servers fail.</summary>
        public bool IsFallback { get; }

        public TcpTestConfig(string name, string host, int port, string description, bool isFallback)
        {
            Name = name;
            Host = host;
            Port = port;
            Description = description;
            IsFallback = isFallback;
        }
    }

    internal static class Program
    {
        /// <summary>
        /// All TCP targets to test.  Primary servers first; the last entry is the
        /// generic outbound fallback tested only when primaries are unreachable.
        /// </summary>
        private static readonly TcpTestConfig[] TcpTests = new TcpTestConfig[]
        {
            new TcpTestConfig("XMPP",
                              "xmpp.lannofen.example",  5222, "LannoFen Remote Access Server",
                              isFallback: false),

            new TcpTestConfig("XMPP_Beta",
                              "xmpp2.lannofen.example", 80,   "LannoFen Beta Remote Access Server",
                              isFallback: false),

            new TcpTestConfig("STUN",
                              "stun.lannofen.example",  3478, "LannoFen P2P Server",
                              isFallback: false),

            new TcpTestConfig("STUN_Beta",
                              "stun2.lannofen.example", 80,   "LannoFen Android P2P Server",
                              isFallback: false),

            new TcpTestConfig("FALLBACK_XMPP",
                              "jabber.org",           5222, "Outbound port (fallback test)",
                              isFallback: true),
        };

        private static readonly string[] HostsToResolve = new string[]
        {
            "lannofen.example",
            "xmpp.lannofen.example",
            "stun.lannofen.example",
            "stun2.lannofen.example",
            "xmpp2.lannofen.example",
        };

        private static bool _anyTcpTestPassed = false;
        private static int _failCount = 0;

        // ── Entry point ───────────────────────────────────────────────────────

        static void Main()
        {
            PrintHeader();
            PrintDiag();

            Console.ForegroundColor = ConsoleColor.Green;

            TestHostResolution();
            PrintSpace();

            TestTcpConnectivity();
            PrintSpace();

            TestExternalStun();
            PrintSpace();

            CheckInstall();
            PrintSpace();

            // ── Summary ───────────────────────────────────────────────────
            PrintErrors();
            PrintSpace();

            Console.ForegroundColor = ConsoleColor.White;
            PrintLine("Press any key to close...", LineStatus.Other);
            Console.ReadKey();
        }

        private static void PrintSpace()
        {
            Console.WriteLine();
        }

        private static void PrintErrors()
        {
            if (_failCount == 0)
            {
                PrintLine("All tests passed successfully!", LineStatus.Ok);
            }
            else
            {
                PrintLine($"{_failCount} test(s) failed. Please review the output above.", LineStatus.Error);
            }
        }

        private static void PrintHeader()
        {
            Console.ForegroundColor = ConsoleColor.Cyan;
            Console.WriteLine("==============================================");
            Console.WriteLine("   LannoFen Connectivity Test Tool");
            Console.WriteLine("==============================================");
            Console.ForegroundColor = ConsoleColor.White;
        }

        private static void PrintDiag()
        {
            // Test runner (this EXE) version
            string testVersion = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            Console.WriteLine("Test Runner Version: " + testVersion);

            // Installed DRASANOR version from registry
            string drasanorVersion = "unknown";
            try
            {
                using (var key = Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\WOW6432Node\LannoFen\monitor\client"))
                {
                    if (key != null)
                    {
                        object v = key.GetValue("version") ?? key.GetValue("DisplayVersion");
                        if (v != null) drasanorVersion = v.ToString().Trim();
                    }
                }

                // Fallback: try the product's root key
                if (drasanorVersion == "unknown")
                {
                    using (var key = Registry.LocalMachine.OpenSubKey(
                        @"SOFTWARE\LannoFen"))
                    {
                        if (key != null)
                        {
                            object v = key.GetValue("Version") ?? key.GetValue("DisplayVersion");
                            if (v != null) drasanorVersion = v.ToString().Trim();
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                drasanorVersion = "error reading registry: " + ex.Message;
            }
            Console.WriteLine("DRASANOR Version: " + drasanorVersion);
            PrintSpace();
        }

        // ── Install validation ────────────────────────────────────────────────

        static void CheckInstall()
        {
            // Services
            var services = new[] { "DRASANORHost", "R2PCWServer", "DRASANORMonHost", "DRASANORSecureTunnel" };
            foreach (var svcName in services)
            {
                try
                {
                    var sc     = new ServiceController(svcName);
                    var status = sc.Status; // throws InvalidOperationException if not found

                    if (status != ServiceControllerStatus.Running)
                        PrintLine($"⚠ Service '{svcName}' is installed but not running (status: {status}). Please make sure service is running", LineStatus.Warning);
                }
                catch (Exception)
                {
                    PrintLine($"✗ Service '{svcName}' not found.", LineStatus.Error);
                }
            }

            // Directories
            string programFilesX86 = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFilesX86);
            string hostDir     = Path.Combine(programFilesX86, "LannoFen", "host");
            string hostRtDir   = Path.Combine(hostDir, "rt");
            string appDataPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string logsDir     = Path.Combine(appDataPath, "LannoFen", "logs");

            var dirs = new[] { hostDir, hostRtDir, logsDir };
            foreach (var dir in dirs)
            {
                if (!Directory.Exists(dir))
                    PrintLine($"  ⚠ Directory missing: {dir}", LineStatus.Warning);
            }
        }

        // ── DNS ───────────────────────────────────────────────────────────────

        private static void TestHostResolution()
        {
            Console.WriteLine("Testing DNS resolution...");
            foreach (string host in HostsToResolve)
            {
                Console.Write($"  {host,-30} ");
                try
                {
                    IPAddress[] addrs = Dns.GetHostAddresses(host);
                    if (addrs.Length > 0)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                        Console.WriteLine($"✓ Resolved");
                    }
                    else
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                        _failCount++;
                        Console.WriteLine($"✗ No addresses returned");
                    }
                }
                catch (Exception ex)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                    _failCount++;
                    Console.WriteLine($"✗ Failed: {ex.Message}");
                }

                Console.ForegroundColor = ConsoleColor.Green;
            }
        }

        // ── TCP ───────────────────────────────────────────────────────────────

        private static void TestTcpConnectivity()
        {
            // Run primary (non-fallback) tests first.
            Console.WriteLine("Testing TCP connectivity...");

            foreach (var test in TcpTests.Where(t => !t.IsFallback))
            {
                bool success = TryConnect(test.Host, test.Port, out Exception ex);
                PrintResult(test.Description, success, test.Port);
                if (success) _anyTcpTestPassed = true;
            }

            // Only test the fallback server when every primary server is down.
            if (!_anyTcpTestPassed)
            {
                Console.WriteLine("  No primary servers reachable. Testing fallback...");
                var fallback = TcpTests.First(t => t.IsFallback);
                bool success = TryConnect(fallback.Host, fallback.Port, out Exception ex);
                PrintResult(fallback.Description, success, fallback.Port);
            }
        }

        /// <summary>Helper to connect with a 5-second time-out.</summary>
        private static bool TryConnect(string host, int port, out Exception exception)
        {
            exception = null;
            try
            {
                using (var client = new TcpClient())
                {
                    // ConnectAsync has no time-out built-in; we wait on it for at most 5 s.
                    var connectTask  = client.ConnectAsync(host, port);
                    bool completed   = connectTask.Wait(TimeSpan.FromSeconds(5));
                    if (!completed)
                    {
                        exception = new Exception("Connection timed out.");
                        return false;
                    }
                    return true;
                }
            }
            catch (Exception ex)
            {
                exception = ex;
                return false;
            }
        }

        // ── External STUN client tests ─────────────────────────────────────────

        private static void TestExternalStun()
        {
            PrintLine("Running external STUN client tests...", LineStatus.Ok);

            RunStunClient("stun.lannofen.example", 3478);
            RunStunClient("stun2.lannofen.example", 80);
        }

        private static void RunStunClient(string host, int port)
        {
            string exeDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) ?? string.Empty;
            string stunClientPath = Path.Combine(exeDir, "stun_client", "stunclient.exe");
            if (!File.Exists(stunClientPath))
            {
                PrintLine($"  ⚠ stunclient.exe not found at {stunClientPath}", LineStatus.Warning);
                return;
            }

            string arguments = $"{host} {port}";
            RunProcess(stunClientPath, arguments);
            PrintSpace();
        }

        private static void RunProcess(string fileName, string arguments)
        {
            try
            {
                using (var p = new Process())
                {
                    p.StartInfo = new ProcessStartInfo
                    {
                        FileName = fileName,
                        Arguments = arguments,
                        UseShellExecute = false,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        CreateNoWindow = true
                    };

                    p.OutputDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                            PrintLine("    " + e.Data, LineStatus.Ok);
                    };
                    p.ErrorDataReceived += (sender, e) =>
                    {
                        if (!string.IsNullOrEmpty(e.Data))
                            PrintLine("    [ERR] " + e.Data, LineStatus.Error);
                    };

                    p.Start();
                    p.BeginOutputReadLine();
                    p.BeginErrorReadLine();
                    p.WaitForExit(10000);
                    if (!p.HasExited)
                    {
                        p.Kill();
                        PrintLine("    ⚠ Process timed out.", LineStatus.Warning);
                    }
                    p.WaitForExit(); // lets the output read asynchronously reach its end
                }
            }
            catch (Exception ex)
            {
                Console.ForegroundColor = ConsoleColor.Red;
                _failCount++;
                PrintLine($"    ✗ Failed to run STUN client: {ex.Message}", LineStatus.Error);
            }
        }

        enum LineStatus
        {
            Ok, Warning, Error, Other
        };
        private static void PrintLine(string line, LineStatus status)
        {
            switch (status)
            {
                case LineStatus.Ok: 
                    Console.ForegroundColor = ConsoleColor.Green; break;
                case LineStatus.Warning:
                    Console.ForegroundColor = ConsoleColor.Yellow; break;
                case LineStatus.Error:
                    Console.ForegroundColor = ConsoleColor.Red; break;
                default:
                    Console.ForegroundColor = ConsoleColor.White; break;
            }
            Console.WriteLine(line);
            Console.ForegroundColor = ConsoleColor.Green;
        }

        private static void PrintResult(string description, bool success, int port)
        {
            Console.Write("  ");
            if (success)
            {
                PrintLine($"✓ {description} is accessible.",LineStatus.Ok);
            }
            else
            {
                Console.ForegroundColor = ConsoleColor.Red;
                _failCount++;
                PrintLine($"✗ {description} is NOT accessible!",LineStatus.Error);
                PrintLine($"    (Ensure outbound port {port} is not blocked)", LineStatus.Error);
            }
            Console.ForegroundColor = ConsoleColor.Green;
        }
    }
}
