/*
 * Creates the process's trace sources once, on first use of the class: the attributed Default
 * source and three internal sources named Init, Worker and Message. It also turns on AutoFlush and
 * an indent size of four for System.Diagnostics.Trace.
 */
using System.Diagnostics;
using SELBENOR.Foundation.Tools;

namespace SELBENOR.ApplicationServer.ExeHost
{
    [TraceSourceContainer]
    public static class Traces
    {
        /// <summary>
        /// The constant names both this attribute's source and the instance built in the static
        /// constructor, which keeps the two names equal.
        /// </summary>
        [TraceSource(SELBENORApplicationServer, KnownTraceListeners.ApplicationInsights, SourceLevels.Information)]
        public static TraceSource Default;

        const string SELBENORApplicationServer = "SELBENOR.ApplicationServerExe";

        internal static TraceSource Init;
        internal static TraceSource Worker;
        internal static TraceSource Message;

        static Traces()
        {
            Default = new TraceSource(SELBENORApplicationServer);

            Init = new TraceSource("Init");
            Worker = new TraceSource("Worker");
            Message = new TraceSource("Message");

            TraceSourceHelper.ApplyPreferredListeners(typeof(Traces));

            Trace.AutoFlush = true;
            Trace.IndentSize = 4;
        }
    }
}
