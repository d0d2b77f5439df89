/*
 * Reports how many whole seconds have passed since the last keyboard or mouse input via Win32
 * GetLastInputInfo, returning 0 when the caller's session has no explorer process.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace last_activity
{
    public class LastInputInfo
    {

        [DllImport("user32.dll")]
        static extern bool GetLastInputInfo(ref Lastinputinfo plii);

        public struct Lastinputinfo
        {
            public uint CbSize;
            public uint DwTime;
        }


        public int IdleTime()
        {
                        Process[] ps = Process.GetProcesses();
                        int sessionId = Process.GetCurrentProcess().SessionId;
                        Process explorer = ps.FirstOrDefault(k => (k.SessionId == sessionId && k.ProcessName == "explorer"));
                        if (explorer == null || explorer.Id <= 0)
                        {
                                return 0;
                        }

                        int tickCount;
                        uint idleTicks, lastInputTick;
                        Lastinputinfo plii = new Lastinputinfo();

                        // The API requires CbSize to hold the struct's byte size before the call.
                        plii.CbSize = (uint)Marshal.SizeOf(plii);
                        plii.DwTime = 0;
                        tickCount = Environment.TickCount ;

                        LastInputInfo.GetLastInputInfo(ref plii);
                        lastInputTick = plii.DwTime;
                        // Both values are millisecond tick counters; unsigned subtraction stays
                        // correct across wraparound, e.g. 5000 minus 2000 gives 3000.
                        idleTicks = ((uint)tickCount) - lastInputTick;

                        // A zero difference, or one above int.MaxValue that turns negative when
                        // cast, yields 0.
                        if((int)idleTicks <= 0)
                        {
                                return 0;
                        }

                        // Integer division truncates, so 2999 ms gives 2 seconds.
                        return (int)(idleTicks / 1000u);
        }
    }
}
