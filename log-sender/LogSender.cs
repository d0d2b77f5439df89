/*
 * Prints the last lines of a log file from the RemoteToPC logs folder under common application
 * data, tagged with a tab-separated prefix. Main reads an optional line count and log number from
 * the arguments, maps the number to a file name and passes both to GetLines.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace log_sender
{
    class LogSender
    {
        /// <summary>
        /// Main casts the third argument straight to this enum, so 0 selects SecureTunnel and 4
        /// DeployLog.
        /// </summary>
        enum LogFile
        {
            SecureTunnel = 0,
            Monitoring,
            LegacyTunnel,
            InstallLog,
            DeployLog
        }

        private static string LogEnumToFile(LogFile logEnum)
        {
            string fileName = "";

            switch (logEnum)
            {
                case LogFile.SecureTunnel:
                    fileName = "securetunnel.txt";
                    break;
                case LogFile.Monitoring:
                    fileName = "logfile.txt";
                    break;
                case LogFile.LegacyTunnel:
                    fileName = "hostPipeLog.txt";
                    break;
                case LogFile.InstallLog:
                    fileName = "install.log";
                    break;
                case LogFile.DeployLog:
                    fileName = "deployment.log";
                    break;
                // An undefined number such as 7 lands here and yields an empty name.
                default:
                    break;
            }

            return fileName;
        }

        private static string GetLines(int lineCount, string fileName)
        {
            // Reversing, taking lineCount and reversing again keeps the last lines in file order:
            // 3 of lines A–E gives C, D, E.
            IEnumerable<string> lines = File.ReadLines(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "\\RemoteToPC\\logs\\" + fileName).Reverse().ToArray().Take(lineCount).Reverse().ToArray();
            return string.Join("\n", lines);
        }

        static void Main(string[] args)
        {
            int linesToRead = 50;
            string fileName = "securetunnel.txt";

            // args[0] is never read; a non-numeric count keeps the default of 50.
            if (args.Length > 1)
            {
                int receivedLinesArg = 0;

                if (Int32.TryParse(args[1], out receivedLinesArg))
                {
                    linesToRead = receivedLinesArg;
                }

                int fileEnum = 0;

                if ((args.Length > 2) && (Int32.TryParse(args[2], out fileEnum)))
                {
                    fileName = LogEnumToFile((LogFile)fileEnum);
                }
            }

            string lines = GetLines(linesToRead, fileName);

            Console.Write("log_sender" + '\t' + lines);
        }
    }
}
