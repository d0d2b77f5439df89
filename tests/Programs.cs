using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace Tests
{
    // Runs the programs in bin/ under mono, as their users do.
    static class Programs
    {
        public static readonly string Bin =
            Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "bin"));

        public static Process Start(string exe, string args)
        {
            return StartCommand("mono", exe + " " + args);
        }

        public static Process StartCommand(string file, string args)
        {
            var info = new ProcessStartInfo(file, args)
            {
                WorkingDirectory = Bin,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            return Process.Start(info);
        }

        // Runs a command of this machine (xdotool, pkill, pgrep) and returns its exit code.
        public static int Exec(string file, string args)
        {
            using (Process p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false }))
            {
                p.WaitForExit();
                return p.ExitCode;
            }
        }

        // The next line the program prints, waiting at most 20 seconds.
        public static string ReadLine(Process p)
        {
            Task<string> line = p.StandardOutput.ReadLineAsync();
            if (!line.Wait(TimeSpan.FromSeconds(20)))
            {
                throw new TimeoutException("no line from " + p.StartInfo.Arguments);
            }
            return line.Result;
        }

        public static Tuple<string, int> Run(string exe, string args)
        {
            return RunCommand("mono", exe + " " + args);
        }

        // Runs to the end with its input closed; returns what it printed and its exit code.
        public static Tuple<string, int> RunCommand(string file, string args)
        {
            using (Process p = StartCommand(file, args))
            {
                p.StandardInput.Close();
                string output = p.StandardOutput.ReadToEnd();
                p.WaitForExit();
                return Tuple.Create(output, p.ExitCode);
            }
        }
    }
}
