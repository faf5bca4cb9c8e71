// Example: the worker-service host's part for 002's plug-in, and no more.
//   WorkerServiceHost.exe <scheduler path> <scheduler data path>
// loads the plug-in through MEF from its dll next to this program, exports the gateway settings as
// "QueueThreadStarter.Arguments", registers the instance id, sets the scheduler paths, starts the
// plug-in, and stops it when Enter is pressed.
using System;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using Dorrinex.ServiceFoundation.ComponentModel.Composition;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Dorrinex.WorkerService.Contract;
using Dorrinex.WorkerService.Implementation;

namespace WorkerServiceHost
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: WorkerServiceHost.exe <scheduler path> <scheduler data path>");
                return 2;
            }

            ConfigValues.SetSchedulerPaths(args[0], args[1]);

            InstanceID.RegisterInstanceID(2.0, out int returnCode, out string returnMessage);
            Console.WriteLine($"RegisterInstanceID: {returnCode} {returnMessage}");

            var catalog = new DirectoryCatalog(AppDomain.CurrentDomain.BaseDirectory, "Dorrinex.WorkerService.Monitoring.LMGMonitoring.dll");
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue("QueueThreadStarter.Arguments", new MessageGatewayCommandLine { SecondaryEndpoint = "LocalWin" });
            MEFSingleton.Container = container;

            var plugins = container.GetExportedValues<IWindowsServicePlugin>();
            foreach (var plugin in plugins)
            {
                plugin.OnStart(args);
            }

            Console.WriteLine("Host running. Enter stops it.");
            Console.ReadLine();

            foreach (var plugin in plugins)
            {
                plugin.OnStop();
            }
            return 0;
        }
    }
}
