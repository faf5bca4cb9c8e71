namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System.Collections.Generic;

    /// <summary>
    /// Further named values sent with the status report (e.g. the plug-in's intervals).
    /// </summary>
    public class Properties : Dictionary<string, string>
    {
    }
}
