using System;
using System.Globalization;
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
    }
}
