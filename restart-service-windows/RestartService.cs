/*
 * Restarts a Windows service and reports the outcome as both printed text and the process exit
 * code. A running service is stopped with a 20-second wait, then a start is requested.
 */
using System;
using System.ServiceProcess;

namespace restart_service_windows
{
    static class RestartService
    {
        static long ToUnixTime(DateTime date)
        {
            DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            // Convert.ToInt64 rounds the fractional seconds to the nearest value rather than
            // truncating them, so 1.6 seconds becomes 2.
            return Convert.ToInt64((date - epoch).TotalSeconds);
        }

        static string Timestamp()
        {
            return ToUnixTime(DateTime.UtcNow).ToString();
        }

        static string Sys()
        {
            return "desktop";
        }

        static int RecoverService(string serviceName)
        {
            ServiceController srv = new ServiceController(serviceName);
            if (srv.Status == ServiceControllerStatus.Running)
            {
                try
                {
                    TimeSpan timeout = TimeSpan.FromMilliseconds(20 * 1000);
                    srv.Stop();
                    // A failed stop or a timed-out wait is swallowed, so a start is still
                    // attempted.
                    srv.WaitForStatus(ServiceControllerStatus.Stopped, timeout);
                }
                catch (Exception)
                {
                }
            }
            try
            {
                srv.Start();
                // The result 0 only means the start request was accepted, because Start does not
                // wait for the Running state.
                return 0;
            }
            catch (Exception)
            {
                return 1;
            }
        }

        static int Main(string[] args)
        {
            string serviceName = "DRASANORHost";
            // The name is read from the second argument, so a single argument keeps the default.
            if (args.Length > 1)
            {
                serviceName = args[1];
            }
            int rc = RecoverService(serviceName);
            Console.Write("service_recovered\t" + rc);
            return rc;
        }
    }
}
