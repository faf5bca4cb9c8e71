/*
 * Exposes one static TraceSource for portal processing, and on first use the static constructor
 * hands this class to a listener-setup helper.
 */
using System.Diagnostics;
using SELBENOR.Foundation.Tools;

namespace SELBENOR.ApplicationServer.PortalProcessing
{
	[TraceSourceContainer]
	public static class Traces
	{
		/// <summary>
		/// The same name feeds both the attribute and the TraceSource, so the two stay matched.
		/// </summary>
		private const string SELBENORApplicationServer = "SELBENOR.ApplicationServer.PortalProcessing";

		[TraceSource(SELBENORApplicationServer, KnownTraceListeners.CentralLog, SourceLevels.Information, false)]
		public static TraceSource Default = new TraceSource(SELBENORApplicationServer);

		static Traces()
		{
			// Static field initializers run first, so Default already exists when the helper runs.
			TraceSourceHelper.ApplyPreferredListeners(typeof(Traces));
		}
	}
}
