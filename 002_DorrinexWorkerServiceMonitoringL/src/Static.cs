/*
 * Shared tracing: one TraceSource named after the executing assembly, plus a helper that prefixes
 * messages with a local timestamp.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    using System;
    using System.Diagnostics;
    using System.Reflection;

    internal static class Static
    {
        internal static void TraceInformation(string text, params object[] args)
        {
            // With no arguments the text is not formatted, so braces in it stay literal.
            if (args == null || args.Length == 0)
            {
                Trace.TraceInformation($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}");
            }
            else
            {
                Trace.TraceInformation($"{DateTime.Now:yyyy-MM-dd HH:mm:ss} {text}", args);
            }
        }


        internal static TraceSource Trace = new TraceSource(Assembly.GetExecutingAssembly().GetName().Name);
    }
}
