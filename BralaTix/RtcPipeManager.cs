using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using Microsoft.Win32.SafeHandles;

namespace BralaTix
{
    // Starts rtcPipe.exe as the user of a Windows session (Windows only), its output relayed to Process1.
    static class RtcPipeManager
    {
        public static Process Process1 { get; set; }
        public static string jid { get; set; }
        private static StreamWriter _input;

        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        private struct StartupInfo
        {
            public int cb;
            public string lpReserved, lpDesktop, lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct ProcessInformation
        {
            public IntPtr hProcess, hThread;
            public int dwProcessId, dwThreadId;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct SecurityAttributes
        {
            public int nLength;
            public IntPtr lpSecurityDescriptor;
            public bool bInheritHandle;
        }

        [DllImport("wtsapi32.dll", SetLastError = true)]
        private static extern bool WTSQueryUserToken(int sessionId, out IntPtr token);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CreatePipe(out IntPtr read, out IntPtr write, ref SecurityAttributes sa, int size);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetHandleInformation(IntPtr handle, int mask, int flags);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        [DllImport("advapi32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        private static extern bool CreateProcessAsUser(IntPtr token, string application, string commandLine,
            IntPtr processAttributes, IntPtr threadAttributes, bool inheritHandles, int creationFlags,
            IntPtr environment, string currentDirectory, ref StartupInfo startupInfo, out ProcessInformation processInformation);

        public static bool LaunchAsCurrentUserRedirect(string commandLine, int sessionId)
        {
            IntPtr token;
            if (!WTSQueryUserToken(sessionId, out token))
            {
                return false;
            }
            var sa = new SecurityAttributes { nLength = Marshal.SizeOf(typeof(SecurityAttributes)), bInheritHandle = true };
            IntPtr inRead, inWrite, outRead, outWrite;
            CreatePipe(out inRead, out inWrite, ref sa, 0);
            CreatePipe(out outRead, out outWrite, ref sa, 0);
            SetHandleInformation(inWrite, 1, 0);
            SetHandleInformation(outRead, 1, 0);

            var si = new StartupInfo
            {
                cb = Marshal.SizeOf(typeof(StartupInfo)),
                lpDesktop = @"winsta0\default",
                dwFlags = 0x100, // STARTF_USESTDHANDLES
                hStdInput = inRead,
                hStdOutput = outWrite,
                hStdError = outWrite
            };
            ProcessInformation pi;
            bool started = CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, true,
                0x08000000, IntPtr.Zero, null, ref si, out pi); // CREATE_NO_WINDOW
            CloseHandle(token);
            CloseHandle(inRead);
            CloseHandle(outWrite);
            if (!started)
            {
                CloseHandle(inWrite);
                CloseHandle(outRead);
                return false;
            }
            CloseHandle(pi.hThread);
            CloseHandle(pi.hProcess);

            _input = new StreamWriter(new FileStream(new SafeFileHandle(inWrite, true), FileAccess.Write)) { AutoFlush = true };
            var output = new StreamReader(new FileStream(new SafeFileHandle(outRead, true), FileAccess.Read));
            new Thread(() =>
            {
                string line;
                while ((line = output.ReadLine()) != null)
                {
                    Process1?.StandardInput.WriteLine(line);
                }
            }) { IsBackground = true }.Start();
            return true;
        }

        public static void WriteInput(string line)
        {
            _input?.WriteLine(line);
        }
    }
}
