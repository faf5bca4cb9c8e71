/*
 * Holds the one TraceSource, named after this assembly, that the helper classes trace through.
 */
using System.Diagnostics;
using System.Reflection;

namespace Dorrinex.ServiceFoundation.LegacyApplicationHelper;
static internal class Static
{
    static internal TraceSource Trace = new TraceSource(Assembly.GetExecutingAssembly().GetName().Name);
}
