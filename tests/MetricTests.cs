using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace Tests
{
    public class MetricTests
    {
        [Fact]
        public void CpuLoadPrintsTheLoadAndExitsByThresholds()
        {
            var ok = Programs.Run("cpu-load-windows.exe", "-w 101 -c 102");
            Assert.Equal(0, ok.Item2);
            string[] parts = ok.Item1.Split('\t');
            Assert.Equal("cpu_load_sec", parts[0]);
            float load = float.Parse(parts[1], CultureInfo.InvariantCulture);
            Assert.InRange(load, 0, 100);
            Assert.Equal(1, Programs.Run("cpu-load-windows.exe", "-c 101 -w 0").Item2);
            Assert.Equal(2, Programs.Run("cpu-load-windows.exe", "-w 0 -c 0").Item2);
        }
    
        [Fact]
        public void MemUsagePrintsTheUsedPercentageAndExitsByThresholds()
        {
            var meminfo = File.ReadAllLines("/proc/meminfo").Select(l => l.Split(new[] { ' ', ':' }, StringSplitOptions.RemoveEmptyEntries))
                .ToDictionary(f => f[0], f => double.Parse(f[1], CultureInfo.InvariantCulture));
            double expected = 100 - meminfo["MemAvailable"] / meminfo["MemTotal"] * 100;

            var ok = Programs.Run("mem-usage-windows.exe", "x -w 101 -c 102");
            Assert.Equal(0, ok.Item2);
            string[] parts = ok.Item1.Split('\t');
            Assert.Equal("mem_usage_sec", parts[0]);
            Assert.InRange(float.Parse(parts[1], CultureInfo.InvariantCulture), expected - 2, expected + 2);
            Assert.Equal(1, Programs.Run("mem-usage-windows.exe", "x -c 101 -w 0").Item2);
            Assert.Equal(2, Programs.Run("mem-usage-windows.exe", "x -w 0 -c 0").Item2);
        }

        [Fact]
        public void LastActivityExitsWithTheSecondsSinceTheLastInput()
        {
            // No explorer in the session, as in a service's: no user to be idle.
            Assert.Equal(0, Programs.Run("last-activity.exe", "").Item2);

            Process explorer = Process.Start(Path.Combine(Programs.Bin, "explorer"));
            try
            {
                Programs.Exec("xdotool", "mousemove 10 10");
                Thread.Sleep(3500);
                Assert.InRange(Programs.Run("last-activity.exe", "").Item2, 3, 10);

                Programs.Exec("xdotool", "mousemove 20 20");
                Assert.InRange(Programs.Run("last-activity.exe", "").Item2, 0, 1);
            }
            finally
            {
                explorer.Kill();
            }
        }

        [Fact]
        public void LogSenderSendsTheLastLinesOfTheChosenFile()
        {
            string logs = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemoteToPC\\logs\\";
            Directory.CreateDirectory(logs);
            File.WriteAllLines(logs + "securetunnel.txt", Enumerable.Range(1, 60).Select(i => "tunnel " + i));
            File.WriteAllLines(logs + "install.log", new[] { "install 1", "install 2" });

            Assert.Equal("log_sender\t" + string.Join("\n", Enumerable.Range(11, 50).Select(i => "tunnel " + i)),
                Programs.Run("log-sender.exe", "").Item1);
            Assert.Equal("log_sender\ttunnel 58\ntunnel 59\ntunnel 60", Programs.Run("log-sender.exe", "x 3").Item1);
            Assert.Equal("log_sender\tinstall 2", Programs.Run("log-sender.exe", "x 1 3").Item1);
        }
    }
}
