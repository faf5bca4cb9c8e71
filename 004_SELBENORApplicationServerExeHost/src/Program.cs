/*
 * Runs the application server as a console process. Main parses the command line or a default
 * argument file, passes connection data to LegacyApplicationData, prepares a log folder, renames
 * trace listener files per organization, starts the worker timer and then blocks in
 * SELBENORServiceHost.Run. On each tick, a System.Timers.Timer starts a QueueWorker and counts
 * consecutive failures, and it ends the process through CriticalExit once the count passes the
 * limit. The timer handler, StopWorker, CriticalExit and SetMaxProcessingTime share the static
 * fields for the failure count, limit, interval, timer and worker. When Run returns, StopWorker
 * halts the timer, the worker and RepetitionManager and flushes the trace sources before Main
 * returns Run's result.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing;
using SELBENOR.Foundation.Tools;
using Timer = System.Timers.Timer;

namespace SELBENOR.ApplicationServer.ExeHost
{
    internal class Program
    {
        /// <summary>
        /// Port for the service host and the console title; Main replaces it with the sdnport
        /// argument when one is given, so "9000" gives 9000.
        /// </summary>
        private static int AppServerPort = 8090;

        #region vars

        /// <summary>
        /// Number of QueueWorker starts that failed in a row; a successful start sets it back to 0,
        /// and TimerOnElapsed ends the process once it exceeds _maxWorkerFails.
        /// </summary>
        private static int _workerFails = 0;
        private static int _maxWorkerFails = 10;
        /// <summary>
        /// Timer interval in milliseconds, read by SetMaxProcessingTime; it holds 180000 until
        /// InitTimer replaces it with the configured interval.
        /// </summary>
        private static int _interval = 180000;
        private static readonly CommandLineArgs _arguments = new CommandLineArgs();
        private static SELBENORServiceHost _serviceHost;
        private static Timer _timer;
        private static QueueWorker _worker;

        #endregion

        #region Initialization

        /// <summary>
        /// Set by InitTimer from the result it receives; InitializeSync runs its checks only while
        /// this is false.
        /// </summary>
        public static bool Initialized { get; set; }
        private static InitializationWorker InitWorker { get; set; }

        #endregion

        #region Properties

        /// <summary>
        /// Setting a new limit also resets the failure count, so the new limit is counted from
        /// zero.
        /// </summary>
        public static int MaxWorkerFails
        {
            get { return _maxWorkerFails; }
            set
            {
                _maxWorkerFails = value;
                _workerFails = 0;
            }
        }
        public static CommandLineArgs Arguments => _arguments;

        #endregion

        #region Main

        /// <summary>
        /// Returns -1 when argument parsing does not continue, otherwise the value returned by the
        /// service host's Run.
        /// </summary>
        private static int Main(string[] args)
        {
            // Falls keine Argumente übergeben werden, nehmen wir eine Standard-Argumentdatei
            if (args.Length == 0)
            {
                // The default is a single argument: '@' followed by the args file path built from
                // the ROOTPATH environment variable.
                var arg = string.Format("@{0}",
                    Path.Combine(Environment.GetEnvironmentVariable("ROOTPATH"),
                        @"..\bin\sdnfull.args"));
                args = new[] {arg};
            }
            if (!_arguments.ParseAndContinue(args))
            {
                return -1;
            }

            // Convert.ToInt32 throws a FormatException for a port value that is not a whole
            // number.
            if (!string.IsNullOrEmpty(_arguments.SELBENORPort)) AppServerPort = Convert.ToInt32(_arguments.SELBENORPort);

            Console.Title =
                $"SELBENOR ApplicationServer: MachineName={Environment.MachineName}, AppServerPort={AppServerPort}";

            // Connection data is applied only when the legacy singleton exists, and the title
            // shows server and database only when appdata is given and resolves.
            if (LegacyApplicationData.Instance != null)
            {
                LegacyApplicationData.Instance.OrganizationId = _arguments.OrganizationId;
                LegacyApplicationData.Instance.ApplicationType =
                    LegacyApplicationData.ResolveApplicationType(_arguments.ClientType);

                string server, name;
                if (!string.IsNullOrEmpty(_arguments.ConfigurationAppData) &&
                    LegacyApplicationData.ResolveConnectionString(_arguments.ConfigurationAppData,
                        out server,
                        out name))
                {
                    LegacyApplicationData.Instance.SetConnectionInformation(server, name);
                    Console.Title =
                        $"SELBENOR ApplicationServer: MachineName={Environment.MachineName}, Port={AppServerPort}, LogicalPath={server}, DbName={name}";
                }
            }

            // We should have a SELBENOR log folder in case a consuming class wants the log via disc
            var path = "";
            try
            {
                // The folder lies under the executable's directory; if creating it fails, the
                // error goes to the console and startup carries on.
                path = Path.Combine(
                    Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                    @"Daten\0\0\Logs\SELBENOR-Processing");
                if (!Directory.Exists(path)) Directory.CreateDirectory(path);
            }
            catch (Exception ex)
            {
                Console.WriteLine($"Fehler beim Anlegen des Log-Pfads ({path}): {ex}");
            }

            // Listener file names are rewritten here, before Main writes its own first trace.
            UpdateTraceListeners();

            InitWorker = new InitializationWorker(_arguments.OrganizationId);
            InitWorker.Finished += InitTimer;
            // Calling InitTimer directly with Skipped leaves Initialized false, and because
            // InitTimer unsubscribes itself, this also removes the Finished subscription made just
            // above.
            InitTimer(new InitializationEventArgs(InitializationResultType.Skipped));


            // dieser Aufruf wird immer am Ende der Main stehen und erst beim Host-Runup beendet werden
            _serviceHost = new SELBENORServiceHost(Environment.MachineName, AppServerPort);
            Traces.Default.Trace(TraceEventType.Information,
                TraceMessage.Build(@"Startnachricht", @"Service wird gestartet ...", _serviceHost));
            // Run blocks until the host finishes; only after that are the worker and timer
            // stopped.
            var ret = _serviceHost.Run(); // run method will stop at the end (when console command is entered)

            StopWorker();

            return ret;
        }

        // if DB Init Worker has been Successfull, we can start normal worker run
        private static void InitTimer(InitializationEventArgs args)
        {
            // Only a Successfull result sets Initialized; the Skipped result passed from Main sets
            // it to false.
            Initialized = args.Result == InitializationResultType.Successfull;
            InitWorker.Finished -= InitTimer;

            int interval = 30000;
            var timerInterval = ConfigurationManager.AppSettings["WorkerTimerInterval"];
            // The setting is in seconds: "60" gives 60000 ms. An empty setting or one that is no
            // number keeps 30000 ms.
            if (!string.IsNullOrEmpty(timerInterval) && int.TryParse(timerInterval, out int seconds))
                interval = seconds * 1000;

            // The failure count and limit are reset to 0 and 10 before the MaxWorkerFails setting
            // is read; an empty or non-numeric setting keeps the limit at 10.
            _workerFails = 0;
            _maxWorkerFails = 10;
            _interval = interval;
            timerInterval = ConfigurationManager.AppSettings["MaxWorkerFails"];
            if (!string.IsNullOrEmpty(timerInterval) && int.TryParse(timerInterval, out int maxWorkerFails)) _maxWorkerFails = maxWorkerFails;

            // Elapsed is raised on a thread-pool thread once per interval, since AutoReset is true
            // by default.
            _timer = new Timer();
            _timer.Elapsed += TimerOnElapsed;
            _timer.Interval = interval;
            _timer.Start();
            // The TimeSpan is built from whole seconds, so 30000 ms shows as 00:00:30.
            TraceInit.Trace(TraceEventType.Information, @"Verarbeitungstimer",
                @"Timer gestartet mit Intervall {0:hh}:{0:mm}:{0:ss}", new TimeSpan(0, 0, interval / 1000));
            
            Traces.Init.Flush();

            // Starten des Reminder Managers
            RepetitionManager.Initialize(interval);

            // Runs the first worker pass at once on the calling thread, instead of waiting one
            // full interval.
            TimerOnElapsed(null, null);
        }

        #endregion

        #region methods
        /// <summary>
        /// Timer callback; a null sender and null args mark the direct call from InitTimer.
        /// </summary>
        private static void TimerOnElapsed(object sender, ElapsedEventArgs elapsedEventArgs)
        {
            // With the default limit of 10, ticks go ahead while the count is 0 to 10; after the
            // eleventh failure in a row the count is 11, and the next tick exits with code 71.
            if (_workerFails > _maxWorkerFails)
            {
                CriticalExit(KnownExitCode.WorkerFailsExeeded, @"Maximale Anzahl QueueWorker-Fails (" +
                                                               _maxWorkerFails + @") überschritten");
                return;
            }

            // The QueueWorker is created on the first tick and reused by every later tick.
            if (_worker == null) _worker = new QueueWorker(_arguments.OrganizationId);

            // The logged duration is the timer interval in whole seconds.
            TraceWorker.Trace(TraceEventType.Start, @"Timer", @"QueueWorker start ({0:hh}:{0:mm}:{0:ss})",
                new TimeSpan(0, 0, (int) _timer.Interval / 1000));
            // Only the bool from Start counts: true clears the failure count, false adds one to
            // it.
            if (_worker.Start())
            {
                _workerFails = 0;
            }
            else
            {
                _workerFails++;
                TraceWorker.Trace(TraceEventType.Error, @"Timer", @"QueueWorker failed ({0})", _workerFails);
            }
        }

        /// <summary>
        /// Called after Run returns and from CriticalExit; it can run before any timer or worker
        /// exists, which is why both are checked for null.
        /// </summary>
        public static void StopWorker()
        {
            // Frame 1 of the stack is the caller, and its type and method name are traced to show
            // which path stopped the worker.
            var stackTrace = new StackTrace (); //call stack 
            var stackFrame = stackTrace.GetFrame (1); //one frame up, to our caller.
            var methodBase = stackFrame?.GetMethod (); //get calling method base
            if (methodBase != null)
                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build($"StopWorker --> Called from {methodBase.ReflectedType?.Name}.{methodBase.Name}"));

            if (_timer != null)
            {
                _timer.Stop();
                _timer.Dispose();
            }

            // When the worker's Stop returns false, the thread waits 10 seconds before
            // RepetitionManager is terminated and the traces are flushed.
            if (_worker != null && !_worker.Stop()) Thread.Sleep(10000);

            // Stoppen des Reminder Managers
            RepetitionManager.Terminate();

            // Flushing all four trace sources writes out buffered entries before the process ends.
            Traces.Init.Flush();
            Traces.Worker.Flush();
            Traces.Message.Flush();
            Traces.Default.Flush();
        }

        /// <summary>
        /// Stops all services, the timer and the worker, waits 5 seconds, then ends the process
        /// with the enum value as exit code (for example 70 for InitializationFailed), so it does
        /// not return.
        /// </summary>
        public static void CriticalExit(KnownExitCode exitCode, string message)
        {
            TraceWorker.Trace(TraceEventType.Warning,
                @"Prozess wird aufgrund eines Fehlers automatisch beendet",
                message);
            _serviceHost?.StopAllServices();
            StopWorker();
            Thread.Sleep(5000);
            Environment.Exit((int) exitCode);
        }

        public static void CriticalExitAsync(KnownExitCode exitCode, string message)
        {
            // The exit runs on a thread-pool task, so the caller returns at once while the
            // shutdown proceeds.
            Task.Run(() => CriticalExit(exitCode, message));
        }

        /// <summary>
        /// Counts and prints how many listeners, across the four Traces sources and the two named
        /// TraceSource instances, had their file name rewritten.
        /// </summary>
        private static void UpdateTraceListeners()
        {
            Console.WriteLine($@"[SELBENOR.ApplicationServer.ExeHost] UpdateTraceListeners (OrganizationId: {Arguments.OrganizationId})");

            int result = 0;
            foreach (TraceListener listener in Traces.Init.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            foreach (TraceListener listener in Traces.Worker.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            foreach (TraceListener listener in Traces.Message.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            foreach (TraceListener listener in Traces.Default.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            TraceSource traceSource = new TraceSource("SELBENOR.ApplicationServer.PortalProcessing");
            foreach (TraceListener listener in traceSource.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            traceSource = new TraceSource("Dorrinex.CLI.Base");
            foreach (TraceListener listener in traceSource.Listeners)
            {
                if (UpdateTraceListener(listener))
                    result++;
            }

            Console.WriteLine($@"[SELBENOR.ApplicationServer.ExeHost] UpdateTraceListeners {result}x erfolgreich");
        }

        /// <summary>
        /// Returns true when the non-public fileName field of a TextWriterTraceListener was found
        /// and written; any other listener type, or any exception, gives false.
        /// </summary>
        private static bool UpdateTraceListener(TraceListener listener)
        {
            bool result = false;
            try
            {
                FieldInfo fi = null;
                string fileName = "";
                if (listener is TextWriterTraceListener)
                {
                    // The file name is read and written through reflection on the non-public
                    // fileName field of TextWriterTraceListener.
                    fi = typeof(TextWriterTraceListener).GetField("fileName", BindingFlags.NonPublic | BindingFlags.Instance);
                    fileName = fi?.GetValue(listener) as string;
                }

                if (!string.IsNullOrEmpty(fileName))
                {
                    var split = fileName.LastIndexOf(".", StringComparison.Ordinal);
                    if (split >= 0)
                    {
                        // The organization id goes before the last dot, so "worker.log" with id
                        // "7" becomes "worker_7.log"; a name without a dot is written back
                        // unchanged.
                        fileName = fileName.Substring(0, split) + "_" + Arguments.OrganizationId + fileName.Substring(split);
                    }
                }

                if (fi != null)
                {
                    fi.SetValue(listener, fileName);
                    result = true;
                }
            }
            catch (Exception)
            {
            }

            return result;               
        }

        // if called initializing is checked synchronously and resturded when finished
        public static InitializationResultType InitializeSync()
        {
            if (!Initialized)
            {
                TraceInit.Trace(TraceEventType.Information, @"Initialisierung", @"Starte Prüfungen Sync ...");
                // Calls the worker's work and completion handlers directly with null arguments, so
                // the checks run synchronously on the caller's thread.
                InitWorker.SetStartTime();
                InitWorker.WorkerOnDoWork(null, null);
                InitWorker.WorkerOnRunWorkerCompleted(null, null);

                // A failed check ends the process through CriticalExit, so the return below is
                // reached only after success or when the process was already initialized.
                if (InitWorker.Result != InitializationResultType.Successfull)
                {
                    _timer?.Stop();
                    CriticalExit(KnownExitCode.InitializationFailed,
                        @"Fehler bei den sync. Initialisierungs-Prüfungen");
                }
            }

            return InitWorker.Result;
        }

        /// <summary>
        /// Derives the failure limit from a timeout; with the 30000 ms default interval, 30 minutes
        /// gives 1 + 1800000 / 30000 = 61 allowed failures.
        /// </summary>
        public static void SetMaxProcessingTime(int timeoutInMinutes)
        {
            // 35790 minutes is 2147400000 ms, which still fits in an int for the multiplication
            // below.
            if (timeoutInMinutes <= 0 || timeoutInMinutes > 35790) //Max Alowed Timeout
            {
                throw new ArgumentException("Timeout Angabe ist ungültig");
            }

            if (_interval > 0)
            {
                // Assigning through the MaxWorkerFails property also resets the failure count to
                // 0.
                MaxWorkerFails = 1 + (timeoutInMinutes*60*1000/_interval);
            }
        }
        #endregion

        #region subclasses
        /// <summary>
        /// CommandLineParser fills these fields from named values such as appdata, id, clienttype
        /// and sdnport, and every one of them is optional.
        /// </summary>
        [CommandLineParser.ParserUsage("", true)]
        internal class CommandLineArgs : CommandLineParser
        {
            [ValueUsage("Application Data from Portal Configuration", Name = "appdata", IgnoreCase = true,
                Optional = true)]
            public string ConfigurationAppData;

            [ValueUsage("OrganizationId from Portal Configuration", Name = "id", IgnoreCase = true, Optional = true)]
            public string OrganizationId;

            [ValueUsage("ClientType from Portal Configuration", Name = "clienttype", IgnoreCase = true, Optional = true)]
            public string ClientType;

            [ValueUsage("SELBENOR-Port", Name = "sdnport", IgnoreCase = true, Optional = true)]
            public string SELBENORPort;

            /// <summary>
            /// Starts as an empty list rather than null.
            /// </summary>
            [ValueUsage("WCF Services host", Name = "services", IgnoreCase = true, Optional = true)]
            public List<string> Services = new List<string>();
        }

        /// <summary>
        /// Exit codes passed to Environment.Exit by CriticalExit; in this file it receives
        /// InitializationFailed (70) and WorkerFailsExeeded (71).
        /// </summary>
        public enum KnownExitCode
        {
            ControlledInternalShutDown = 10,
            ControlledExternalShutDown = 11,
            ControlledOutOfMemoryShutDown = 12,
            InitializationFailed = 70,
            WorkerFailsExeeded = 71
        }
        #endregion
    }
}
