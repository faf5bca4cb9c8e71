// Stand-in for the monitoring REST service (outside): serves 002's status, command and upload calls
// over a data folder until Enter is pressed or the input is closed.
using System;
using System.Configuration;
using System.IO;

namespace MonitoringService
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: MonitoringService.exe <data folder>");
                return 2;
            }

            string prefix = ConfigurationManager.AppSettings["Prefix"];
            using (var server = new MonitoringServer(prefix, Path.GetFullPath(args[0])))
            {
                server.Start();
                Console.WriteLine($"Monitoring stand-in listening on {prefix}, data in {server.DataFolder}. Enter stops it.");
                Console.ReadLine();
            }
            return 0;
        }
    }
}
