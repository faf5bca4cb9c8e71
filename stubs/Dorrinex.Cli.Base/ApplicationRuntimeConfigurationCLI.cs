// Stand-in for the legacy application's CLI base assembly (Dorrinex.Cli.Base.dll), which the application
// server (004) loads from the legacy application path to set up the database runtime. Here it only records
// that the runtime configuration was initialized and traces it to the "Dorrinex.CLI.Base" source.
using System.Diagnostics;

namespace Dorrinex.CLI.Base
{
    public static class ApplicationRuntimeConfigurationCLI
    {
        private static readonly TraceSource Trace = new TraceSource("Dorrinex.CLI.Base");

        public static bool Initialized { get; private set; }

        public static void InitializeSELBENORRuntimeConfiguration()
        {
            if (Initialized) return;
            Initialized = true;
            Trace.TraceEvent(TraceEventType.Information, 0, "SELBENOR-Laufzeitkonfiguration initialisiert");
            Trace.Flush();
        }
    }
}
