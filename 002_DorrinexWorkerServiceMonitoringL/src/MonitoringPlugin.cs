/*
 * Hosts the monitoring worker as a service plugin exported through MEF. OnStart builds and
 * composes a RestClientWorker, runs it once and then repeats on a timer. OnStop tears down the
 * timer before stopping the worker.
 */
using System;
using System.ComponentModel.Composition;
using Dorrinex.ServiceFoundation.ComponentModel.Composition;
using Dorrinex.WorkerService.Contract;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    [Export(typeof(IWindowsServicePlugin))]
    public class MonitoringPlugin : IWindowsServicePlugin
    {
        private RestClientWorker _worker = null;
        private System.Timers.Timer _timer;

        public event EventHandler<EventArgs> Stop;

        public void OnStart(string[] args)
        {
            Static.TraceInformation("{0}.OnStart", GetType().Name);

            Console.WriteLine("Monitoring Start");

            _worker = new RestClientWorker();

            MEFSingleton.ComposePartsOnce(_worker);

            // WorkerTimer is in seconds: 30 gives a 30000 ms interval.
            _timer = new System.Timers.Timer(Properties.Settings.Default.WorkerTimer * 1000);
            _timer.Elapsed += TimerOnElapsed;
            // Runs the first cycle before the timer starts, so work begins without waiting a full
            // interval.
            TimerOnElapsed(this, null);
            _timer.Start();
        }

        public void OnStop()
        {
            Static.TraceInformation("{0}.OnStop", GetType().Name);

            if (_timer != null)
            {
                // The timer is stopped before the worker, so no new tick starts the worker after
                // StopWorker.
                _timer.Stop();
                _timer.Dispose();
                _timer = null;
            }
            if (_worker != null)
            {
                _worker.StopWorker();
                _worker = null;
            }
            Console.WriteLine("Monitoring Shutdown");
        }

        private void TimerOnElapsed(object sender, System.Timers.ElapsedEventArgs elapsedEventArgs)
        {
            // Fields are copied to locals because OnStop can null them on another thread between
            // the check and the call.
            var worker = _worker;
            var timer = _timer;
            if (worker != null && timer != null)
            {
                // The interval is passed back in seconds: 30000 ms gives StartWorker(30).
                worker.StartWorker((long)(timer.Interval / 1000));
            }
        }
    }
}
