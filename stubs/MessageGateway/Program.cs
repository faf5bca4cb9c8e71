// Stand-in for the Local Message Gateway (an outside Windows service): its program.
// mono Dorrinex.Service.MessageGateway.exe <data folder> - runs until Enter, closed input or Ctrl+C.
using System;
using System.Threading;

namespace Dorrinex.Service.MessageGateway
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: Dorrinex.Service.MessageGateway.exe <data folder>   (the store is <data folder>/LMQ)");
                return 1;
            }

            var host = GatewayHost.Start(args[0]);
            Console.WriteLine($"Message gateway listening on {host.BaseAddress} (MessageGateway, ClientConfiguration, MessageGatewayManagement), store {System.IO.Path.Combine(System.IO.Path.GetFullPath(args[0]), "LMQ")}");
            Console.WriteLine("Enter, end of input or Ctrl+C stops it.");

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            new Thread(() => { Console.ReadLine(); stop.Set(); }) { IsBackground = true }.Start();
            stop.WaitOne();

            host.Stop();
            Console.WriteLine("Message gateway stopped.");
            return 0;
        }
    }
}
