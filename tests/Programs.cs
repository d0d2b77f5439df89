using System;
using System.Diagnostics;
using System.IO;

namespace Tests
{
    // Runs the programs in bin/ under mono, as their users do.
    static class Programs
    {
        public static readonly string Bin =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static Process Start(string exe, string args)
        {
            var info = new ProcessStartInfo("mono", exe + " " + args)
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        public static Tuple<string, int> Run(string exe, string args)
        {
            using (Process p = Start(exe, args))
            {
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return Tuple.Create(output, p.ExitCode);
            }
        }
    }
}
