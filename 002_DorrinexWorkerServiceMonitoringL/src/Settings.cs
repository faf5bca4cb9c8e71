/*
 * Keeps the monitoring interval in seconds, seeded from the stored LMGMonitoringInterval setting,
 * and lets callers change it; accepted changes are saved to user settings and announced through
 * IntervalChanged.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    using System;
    using System.Diagnostics;

    using static Dorrinex.WorkerService.Monitoring.LMGMonitoring.Static;

    using AppSettings = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties.Settings;

    internal static class Settings
    {
        public delegate void IntervalChangedHandler(long interval);

        public static event IntervalChangedHandler IntervalChanged;
        /// <summary>
        /// Starts at 30 and keeps that value if reading the stored setting throws in GetInterval.
        /// </summary>
        private static int Interval { get; set; } = 30;

        static Settings()
        {
            Interval = GetInterval();
        }

        public static void SetInterval(string newValue)
        {
            // Only integers from 30 to 172800 (two days in seconds) that differ from the current
            // value are accepted; "20" or "abc" are ignored and no event fires.
            if (int.TryParse(newValue, out int newInterval)
                && newInterval >= 30 && newInterval <= (int)TimeSpan.FromDays(2).TotalSeconds
                && Interval != newInterval)
            {
                Interval = newInterval;
                try
                {
                    // A failed save is only traced; the in-memory value still changes and
                    // IntervalChanged still fires.
                    if (AppSettings.Default.LMGMonitoringInterval != newInterval)
                    {
                        AppSettings.Default.LMGMonitoringInterval = newInterval;
                        AppSettings.Default.Save();
                    }
                }
                catch (Exception ex)
                {
                    Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                }

                IntervalChanged?.Invoke(newInterval);
            }
        }

        private static int GetInterval()
        {
            try
            {
                Interval = AppSettings.Default.LMGMonitoringInterval;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
            return Interval;
        }
    }
}
