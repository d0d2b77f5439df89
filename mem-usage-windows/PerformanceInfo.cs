using System;
using System.Runtime.InteropServices;

namespace mem_usage_windows
{
    public static class PerformanceInfo
    {
        [DllImport("psapi.dll", SetLastError = true)]
        [return: MarshalAs(UnmanagedType.Bool)]
        private static extern bool GetPerformanceInfo([Out] out PerformanceInformation performanceInformation, [In] int size);

        [StructLayout(LayoutKind.Sequential)]
        private struct PerformanceInformation
        {
            public int Size;
            public IntPtr CommitTotal;
            public IntPtr CommitLimit;
            public IntPtr CommitPeak;
            public IntPtr PhysicalTotal;
            public IntPtr PhysicalAvailable;
            public IntPtr SystemCache;
            public IntPtr KernelTotal;
            public IntPtr KernelPaged;
            public IntPtr KernelNonPaged;
            public IntPtr PageSize;
            public int HandlesCount;
            public int ProcessCount;
            public int ThreadCount;
        }

        private static long ToMiB(Func<PerformanceInformation, IntPtr> pages)
        {
            PerformanceInformation pi;
            if (!GetPerformanceInfo(out pi, Marshal.SizeOf(typeof(PerformanceInformation))))
            {
                return -1;
            }
            return pages(pi).ToInt64() * pi.PageSize.ToInt64() / 1048576;
        }

        public static long GetPhysicalAvailableMemoryInMiB()
        {
            return ToMiB(pi => pi.PhysicalAvailable);
        }

        public static long GetTotalMemoryInMiB()
        {
            return ToMiB(pi => pi.PhysicalTotal);
        }
    }
}
