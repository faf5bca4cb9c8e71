/*
 * Runs a fixed chain of startup checks for one organization on a BackgroundWorker thread and
 * reports the outcome through the Finished event. Start records the start time and queues
 * WorkerOnDoWork. Each check runs only if all earlier ones passed, and the checks share the
 * successful flag, the step counter, the loaded configuration and the processor object. When the
 * work ends, WorkerOnRunWorkerCompleted traces the result and the elapsed time and raises Finished
 * with Result. Result is Successfull when every check passes, Failed when one fails, and Skipped
 * when an exception escapes the checks.
 */
using Dorrinex.Service.MessageGateway.LegacyClient;
using Microsoft.Win32;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.PortalProcessing;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    internal class InitializationWorker
    {
        public delegate void FinishedHandler(InitializationEventArgs args);
        /// <summary>
        /// Raised from WorkerOnRunWorkerCompleted after the checks end; handlers get the outcome in
        /// the event args.
        /// </summary>
        public event FinishedHandler Finished;

        /// <summary>
        /// Unknown from construction until the first WorkerOnDoWork ends; after that it holds
        /// Successfull, Failed or Skipped.
        /// </summary>
        public InitializationResultType Result { get; private set; }

        private BackgroundWorker _worker;
        /// <summary>
        /// Compared as a string with each configuration's organization GUID in its "D" form, so it
        /// must be lowercase hyphenated hex digits to match.
        /// </summary>
        private string _organizationId;
        /// <summary>
        /// Set by SetStartTime; WorkerOnRunWorkerCompleted subtracts it from the current time to
        /// get the run's duration.
        /// </summary>
        private DateTime _startTime;
        
        /// <summary>
        /// The handlers are attached only here, so one instance must not be started again while a
        /// run is in progress, because BackgroundWorker rejects RunWorkerAsync when it is busy.
        /// </summary>
        public InitializationWorker(string organizationId)
        {
            _organizationId = organizationId;
            Result = InitializationResultType.Unknown;
            _worker = new BackgroundWorker();
            _worker.DoWork += WorkerOnDoWork;
            _worker.RunWorkerCompleted += WorkerOnRunWorkerCompleted;
        }

        /// <summary>
        /// Returns at once; the checks run on a thread-pool thread and completion is signalled
        /// through Finished.
        /// </summary>
        public void Start()
        {
            TraceInit.Trace(TraceEventType.Information, "Initialisierung", "Starte Prüfungen ...");
            SetStartTime();
            _worker.RunWorkerAsync();
            TraceInit.Trace(TraceEventType.Information, "Initialisierung", "Prüfungen gestartet ...");
        }

        /// <summary>
        /// Start calls this just before queuing the work; calling it again restarts the duration
        /// measurement.
        /// </summary>
        public void SetStartTime()
        {
            _startTime = DateTime.Now;
        }

        /// <summary>
        /// Each check first sets successful to false and sets it true only on a positive result, so
        /// an exception or a false result ends the chain and all later checks are skipped.
        /// </summary>
        public void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            try
            {
                TraceInit.Trace(TraceEventType.Information, "Initialisierung", "WorkerOnDoWork ...");

                LMGClientConfiguration config = null;
                IPortalMessageProcessing portalProcessor = null;
                // Numbers the checks in the trace output. It grows only for checks that run, and
                // the database check adds one per attempt.
                int prueftestep = 1;
                bool successful = true;
                string prueftext = "Verbindung mit Scheduler möglich?";

                #region Prüfung: _IsAlive, hat der Scheduler den Dienst gestartet?

                if (successful)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    try
                    {
                        LMGClientProxy client = new LMGClientProxy(true);
                        successful = client.IsAlive();
                    }
                    catch (Exception ex)
                    {
                        TraceInit.TraceException(ex, prueftext);
                        successful = false;
                    }
                    TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1}", prueftestep++, prueftext), string.Format("Ergebnis: {0}", successful));
                }

                #endregion

                #region Prüfung: ClientConfiguration ok, ist der Scheduler eingestellt?

                prueftext = "Kann passende ClientConfiguration holen?";
                if (successful)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    try
                    {
                        LMGConfigProxy configProxy = new LMGConfigProxy(true);
                        List<LMGClientConfiguration> configList = new List<LMGClientConfiguration>();
                        // A false return fails the check. Otherwise the first configuration whose
                        // organization GUID, formatted with "D", equals _organizationId is kept
                        // for the database check, and no match also fails.
                        if (configProxy.GetClientConfigurations(Guid.Empty, ref configList))
                        {
                            config = configList.FirstOrDefault(c => c._OrganizationId.ToString("D") == _organizationId);
                            successful = (config != null);
                        }
                    }
                    catch (Exception ex)
                    {
                        TraceInit.TraceException(ex, prueftext);
                        successful = false;
                    }
                    TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1}", prueftestep++, prueftext), string.Format("Ergebnis: {0}", successful));
                }
                #endregion

                #region Prüfung: Kann Handler laden -> Reflections ok?
                prueftext = "Kann PortalMessageProcessing laden?";
                if (successful)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    try
                    {
                        // A null handler counts as a failure, like an exception; the loaded
                        // processor is reused for the database check.
                        portalProcessor = MessageHandlerTools.LoadPortalProcessingHandler(null);
                        successful = (portalProcessor != null);
                    }
                    catch (Exception ex)
                    {
                        TraceInit.TraceException(ex, prueftext);
                        successful = false;
                    }
                    TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1}", prueftestep++, prueftext), string.Format("Ergebnis: {0}", successful));
                }
                #endregion

                #region Prüfung: Kann Laufzeitumgebung für DB festlegen?
                prueftext = "Kann Laufzeitumgebung festlegen ?";
                if (successful)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    try
                    {
                        // The assembly path comes from GetWorkingPath, which throws when no path
                        // is found. Any exception from that lookup, from loading or from the
                        // invoked static method fails this check.
                        Assembly assemblyCli = Assembly.LoadFrom(Path.Combine(GetWorkingPath(), "Dorrinex.Cli.Base.Dll"));
                        if (assemblyCli != null)
                        {
                            // und im CLI den globalen Initialisierer zum Laden der DB-Typen aktivieren
                            Type typeApplExecute = assemblyCli.GetType("Dorrinex.CLI.Base.ApplicationRuntimeConfigurationCLI");
                            // If the type is missing, the static method is not called, yet the
                            // check still passes.
                            if (typeApplExecute != null)
                            {
                                typeApplExecute.InvokeMember("InitializeSELBENORRuntimeConfiguration", BindingFlags.Static | BindingFlags.Public | BindingFlags.InvokeMethod, null, null, null);
                            }
                        }
                        successful = true;
                    }
                    catch (Exception ex)
                    {
                        TraceInit.TraceException(ex, prueftext);
                        successful = false;
                    }
                    TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1}", prueftestep++, prueftext), string.Format("Ergebnis: {0}", successful));
                }
                #endregion

                #region Prüfung: Kann RConnect laden und mit DB verbinden? (4 Versuche!)
                prueftext = "Kann RConnect laden und mit DB verbinden?";
                // Up to four attempts. Only an exception causes the 20-second pause, and only
                // after attempts one to three, so the worst case adds 60 seconds of waiting. A
                // plain false result retries at once.
                if (successful && config != null && portalProcessor != null)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    for (int versuch = 0; versuch < 4 && !successful; versuch++)
                    {
                        try
                        {
                            // Passes the matched configuration's application data and client type
                            // to the loaded processor.
                            successful = portalProcessor.CheckDBConnection(config._ApplicationData, config._ClientType);
                        }
                        catch (Exception ex)
                        {
                            TraceInit.TraceException(ex, prueftext + string.Format(" (Versuch {0})", versuch + 1));
                            successful = false;
                            if (versuch < 3)
                            {
                                // wenn falsch, dann vor dem nächsten Versuch eine Pause
                                Thread.Sleep(20 * 1000);
                            }
                        }
                        // Traced per attempt with an incremented step number, so when all four
                        // attempts run they appear as steps 5 to 8 and the temp-file check becomes
                        // step 9.
                        TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1} (Versuch {2})", prueftestep++, prueftext, versuch + 1), string.Format("Ergebnis: {0}", successful));
                    }
                }
                #endregion

                #region Prüfung: Kann temporäre Datei schrieben und wieder löschen?
                prueftext = "Kann temporäre Datei schreiben und löschen?";
                if (successful)
                {
                    TraceInit.Trace(TraceEventType.Information, string.Format("{0}. Prüfung: {1}", prueftestep, prueftext), "Start");
                    successful = false;
                    try
                    {
                        // Writes four ASCII bytes to a fresh temp file, closes it, waits half a
                        // second and deletes it. Any exception while creating, writing or deleting
                        // fails the check.
                        string fileName = MessageHandlerTools.GetTempFileName("tmp");

                        using (FileStream fs = new FileStream(fileName, FileMode.Create))
                        {
                            string writestring = "test";
                            fs.Write(Encoding.ASCII.GetBytes(writestring), 0, writestring.Length);
                            fs.Flush();
                        }
                        Thread.Sleep(500);
                        File.Delete(fileName);

                        successful = true;
                    }
                    catch (Exception ex)
                    {
                        TraceInit.TraceException(ex, prueftext);
                        successful = false;
                    }
                    TraceInit.Trace(successful ? TraceEventType.Verbose : TraceEventType.Warning, string.Format("{0}. Prüfung: {1}", prueftestep++, prueftext), string.Format("Ergebnis: {0}", successful));
                }
                #endregion

                // Reached only when no exception left the check blocks; successful is true only if
                // every check ran and passed.
                if (successful)
                {
                    Result = InitializationResultType.Successfull;
                }
                else
                {
                    Result = InitializationResultType.Failed;
                }
            }
            catch (Exception ex)
            {
                // An exception outside the per-check handlers, such as one from the trace calls
                // between them, ends the run as Skipped rather than Failed.
                Result = InitializationResultType.Skipped;
                TraceInit.TraceException(ex, "Unerwarteter Fehler bei den Initialisierungs-Prüfungen");
            }
        }

        /// <summary>
        /// Runs after WorkerOnDoWork returns, on the context captured by RunWorkerAsync if there is
        /// one. The duration format shows only the minutes and seconds parts, so 75 seconds prints
        /// 01:15 and one hour and five seconds prints 00:05.
        /// </summary>
        public void WorkerOnRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs runWorkerCompletedEventArgs)
        {
            TimeSpan duration = DateTime.Now - _startTime;
            TraceInit.Trace((Result == InitializationResultType.Successfull ? TraceEventType.Verbose : TraceEventType.Warning), "Initialisierung", "Prüfungen abgeschlossen mit Ergebnis: \"{0}\" (Zeit: {1:mm}:{1:ss})", Result, duration);
            // Cancellation and errors are only traced; Finished is raised with Result either way.
            if (runWorkerCompletedEventArgs != null)
            {
                if (runWorkerCompletedEventArgs.Cancelled)
                {
                    TraceInit.Trace(TraceEventType.Warning, "Initialisierung abgebrochen", "Prüfungen abgebrochen (Cancelled = true)");
                }
                if (runWorkerCompletedEventArgs.Error != null)
                {
                    TraceInit.TraceException(runWorkerCompletedEventArgs.Error, "Initialisierung Fehler");
                }
            }
            if (Finished != null)
            {
                Finished(new InitializationEventArgs(Result));
            }
        }
        
        /// <summary>
        /// Uses the legacy application path when it names an existing directory. Otherwise it reads
        /// a registry value, first under the Wow6432Node view and then under the native view.
        /// Registry.GetValue gives null for a missing key and the "" default for a missing value,
        /// and both move on to the next lookup. If both lookups are empty it throws, which fails
        /// the runtime check. The registry value is returned without checking that its directory
        /// exists.
        /// </summary>
        private string GetWorkingPath()
        {
            string zmisPath = LegacyApplicationData.Instance.LegacyApplicationPath;
            if (string.IsNullOrEmpty(zmisPath) || !Directory.Exists(zmisPath))
            {
                object value = null;

                // Zeim 32-Bit 
                value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Wow6432Node\DORRINEX\Scheduler Server", "ZMISUNC", "");
                if (value == null || string.IsNullOrEmpty(value.ToString()))
                {
                    // Zeim 64-Bit
                    value = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\DORRINEX\Scheduler Server", "ZMISUNC", "");
                    if (value == null || string.IsNullOrEmpty(value.ToString()))
                    {
                        throw new Exception("ZMIS-Pfad konnte aus Registry nicht gelesen werden!");
                    }
                }
                zmisPath = value.ToString();
            }

            return zmisPath;
        }
    }
}
