using System.ServiceProcess;

namespace BralaTix
{
    static class Program
    {
        static void Main(string[] args)
        {
            var tunnel = new DRASANORTunnel();
            if (args.Length > 0 && args[0] == "console")
            {
                tunnel.StartConsole(args);
            }
            else
            {
                ServiceBase.Run(tunnel);
            }
        }
    }
}
