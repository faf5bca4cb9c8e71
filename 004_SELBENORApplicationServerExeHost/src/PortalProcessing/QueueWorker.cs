/*
 * Polls the gateway queues of one organization and dispatches each queued message to the first
 * inbound handler that accepts its type. Start resolves the organization's client configuration
 * and its ImmediateIn and In queue names once, then runs a single pass on a BackgroundWorker. Each
 * pass walks the queues in that order and asks the shared RepetitionManager whether a message may
 * run now. It then locks the message, reads its content into memory or a temp file and calls the
 * handler. According to the handler result it deletes, defers, fails the message or restarts the
 * process, and finally unlocks it. Cancellation is checked between queues, messages and handlers,
 * and Stop is final for the instance.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.Service.MessageGateway.LegacyClient;
using SELBENOR.ApplicationServer.ExeHost.PortalProcessing.InboundHandler;
using SELBENOR.ServiceContract.Common;

namespace SELBENOR.ApplicationServer.ExeHost.PortalProcessing
{
    internal class QueueWorker
    {
        private BackgroundWorker _worker;
        /// <summary>
        /// Compared as a string with each configuration's OrganizationId in "D" format, so it must
        /// be the lowercase hyphenated GUID form.
        /// </summary>
        private string _organizationId;
        /// <summary>
        /// Set by Initialize and passed to every handler call made by this worker.
        /// </summary>
        private LMGClientConfiguration _clientConfiguration;
        /// <summary>
        /// Filled once by Initialize, ImmediateIn before In, so the immediate queue is always
        /// worked first in a pass. While the list is empty, Start tries initialization again.
        /// </summary>
        private List<string> _queueNames;
        /// <summary>
        /// Once Stop has set this, Start never begins another pass.
        /// </summary>
        private bool _stopped;

        /// <summary>
        /// Only wires WorkerOnDoWork to a cancellable BackgroundWorker; queue names are resolved on
        /// the first Start.
        /// </summary>
        public QueueWorker(string organizationId)
        {
            _organizationId = organizationId;
            _queueNames = new List<string>();
            _stopped = false;
            _worker = new BackgroundWorker();
            _worker.WorkerSupportsCancellation = true;
            _worker.DoWork += WorkerOnDoWork;
        }

        /// <summary>
        /// Starts one pass, not a loop, so the caller must call it again for each poll. Returns
        /// false when stopped, when initialization fails or when the previous pass is still
        /// running.
        /// </summary>
        public bool Start()
        {
            if (!_stopped)
            {
                // Initialization is only attempted while no queue names are stored, so after one
                // success it is not repeated.
                if (!_queueNames.Any() && !Initialize())
                {
                    TraceWorker.Trace(TraceEventType.Error, "QueueWorker: Initialisierung abgebrochen");
                    return false;
                }

                if (!_worker.IsBusy)
                {
                    _worker.RunWorkerAsync();
                    return true;
                }
                TraceWorker.Trace(TraceEventType.Warning, "QueueWorker: busy");
            }

            return false;
        }

        /// <summary>
        /// Requests cooperative cancellation. The result only tells whether the worker was idle
        /// right after the request: false means a pass may still finish its current handler call.
        /// </summary>
        public bool Stop()
        {
            _stopped = true;
            TraceWorker.Trace(TraceEventType.Stop, "QueueWorker: cancellation pending...");
            _worker.CancelAsync();
            Thread.Yield();
            return !_worker.IsBusy;
        }

        private void WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            // One proxy per pass serves every gateway call of that pass.
            LMGClientProxy lmgClient = new LMGClientProxy(false);
            // Instance stays null until RepetitionManager.Initialize has run, so that must happen
            // before the first pass.
            RepetitionManager repetitionManager = RepetitionManager.Instance;

            foreach (string queueName in _queueNames)
            {
                if (_worker.CancellationPending)
                {
                    return;
                }

                // Each queue's message list is fetched once per pass.
                IEnumerable<MessageDescription> messageDescriptions = lmgClient.GetMessages(queueName, null, false);
                TraceWorker.Trace(TraceEventType.Verbose, String.Format("QueueWorker \"{0}\": {1} messages found for processing", queueName, messageDescriptions.Count()));

                int number = 0;
                foreach (MessageDescription messageDescription in messageDescriptions)
                {
                    if (_worker.CancellationPending)
                    {
                        break;
                    }

                    number++;
                    TraceWorker.Trace(TraceEventType.Verbose, String.Format("QueueWorker: ({0}) processing started", number), "Message : {0}", messageDescription.MessageId);

                    // Only the first handler whose AreYou accepts the type runs, because every
                    // path through the match ends in a break or return. A message no handler
                    // accepts is left in its queue untouched.
                    foreach (IMessageHandlerInbound messageHandler in
                        MessageHandlersInbound.GetMessageHandlers())
                    {
                        if (_worker.CancellationPending)
                        {
                            break;
                        }

                        if (messageHandler.AreYou(messageDescription.MessageType))
                        {
                            // Program initialization is done lazily on the first message that has
                            // a handler. If it does not succeed, the whole pass ends and the
                            // remaining messages wait for the next Start.
                            if (!Program.Initialized)
                            {
                                InitializationResultType initializationResult =
                                    Program.InitializeSync();
                                Program.Initialized = (initializationResult ==
                                                       InitializationResultType.Successfull);

                                if (initializationResult != InitializationResultType.Successfull)
                                {
                                    TraceWorker.Trace(TraceEventType.Warning, "Verarbeitung wird beendet",
                                                      "Initialisierungs-Prüfungen abgeschlossen mit Ergebnis: \"{0}\"",
                                                      initializationResult);
                                    return;
                                }
                            }

                            // The new message holds only its id until a successful read fills
                            // Description and Content.
                            LMGMessage message = new LMGMessage(messageDescription.MessageId);
                            bool haveRetryContext = false;
                            // A message whose next try has not yet come is logged as deferred and
                            // skipped without being locked. haveRetryContext reports whether an
                            // entry already exists, which decides below whether Update must run.
                            if (!repetitionManager.CanExecute(message.MessageId, out haveRetryContext))
                            {
                                string diagTxt = "Verarbeitung wird zurückgestellt.";
                                TraceWorker.Trace(TraceEventType.Information, message, diagTxt);
                                lmgClient.WriteMessageLogEntry(queueName, message, LogVerbosity.Status, diagTxt);
                                break;
                            }
                            TraceMessages.Trace(TraceEventType.Information, message,
                                                "Start der Verarbeitung mit \"{0}\"", messageHandler.GetType().Name);
                            DateTime start = DateTime.Now;
                            // If the lock cannot be taken, reading, handling and unlocking are all
                            // skipped and only the closing trace is written.
                            if (lmgClient.LockMessage(queueName, message))
                            {
                                bool readDataFromMsg = false;
                                MessageDescription messageDescript = null;
                                // Large content is streamed to a temp file named on the message,
                                // and the finally deletes that file even if reading or handling
                                // throws. Smaller content is read into a byte array.
                                if (lmgClient.HasLargeMessageContent(messageDescription))
                                {
                                    message.ContentFilePath = MessageHandlerTools.GetTempFileName("tmp");
                                    try
                                    {
                                        if (lmgClient.ReadMessageToFile(queueName, message, ref messageDescript,
                                                                        message.ContentFilePath))
                                        {
                                            // The description used by the handler comes from this
                                            // read, not from the queue listing.
                                            message.Description = messageDescript;
                                            HandleMessage(messageHandler, message, queueName);
                                            readDataFromMsg = true;
                                        }
                                    }
                                    finally
                                    {
                                        MessageHandlerTools.DeleteTempFile(message.ContentFilePath);
                                    }
                                }
                                else
                                {
                                    byte[] content = null;
                                    if (lmgClient.ReadMessage(queueName, message, ref messageDescript, ref content))
                                    {
                                        message.Description = messageDescript;
                                        message.Content = content;
                                        HandleMessage(messageHandler, message, queueName);
                                        readDataFromMsg = true;
                                    }
                                }

                                // Results are acted on only when the content was read; otherwise
                                // the message is just unlocked and stays in its queue.
                                if (readDataFromMsg)
                                {
                                    // Update runs before the result is evaluated because it can
                                    // turn Retry into Failed once the give-up time has passed. It
                                    // also sets NumberRetries, which the texts below use. For any
                                    // other result it removes an existing entry.
                                    if (haveRetryContext || message.HandlerResult == HandlerResultType.Retry)
                                    {
                                        repetitionManager.Update(message);
                                    }

                                    // Success is logged with the retry count, e.g. NumberRetries 3
                                    // gives "QueueWorker: Erfolg nach 3 Fehlversuchen.", and then
                                    // the message is deleted from the queue.
                                    if (message.HandlerResult == HandlerResultType.Successfull)
                                    {
                                        StringBuilder diagText = new StringBuilder("QueueWorker:");
                                        if (message.NumberRetries > 0)
                                        {
                                            if (message.NumberRetries == 1)
                                            {
                                                diagText.Append(" Erfolg nach einem Fehlversuch.");
                                            }
                                            else
                                            {
                                                diagText.AppendFormat(" Erfolg nach {0} Fehlversuchen.",
                                                                      message.NumberRetries);
                                            }
                                        }

                                        lmgClient.CreateLogEntry(queueName, message, LogVerbosity.Status,
                                                                 MessageStatus.Successfull, messageHandler.GetType().Name,
                                                                 diagText.ToString());
                                        lmgClient.DeleteMessage(queueName, message);
                                    }
                                    else if (message.HandlerResult == HandlerResultType.Retry)
                                    {
                                        // A retry leaves the message in the queue. The log states
                                        // the wait from GetDuration, and when an exception was
                                        // recorded its text is added and the entry is raised to
                                        // Diagnostic verbosity.
                                        LogVerbosity logVerbosity = LogVerbosity.Status;
                                        StringBuilder diagText = new StringBuilder();
                                        diagText.AppendFormat("QueueWorker: Retry in {0} Min.\n",
                                                              repetitionManager.GetDuration(message.MessageId));
                                        Exception exception = message.Exceptions.FirstOrDefault();
                                        if (exception != null)
                                        {
                                            diagText.Append(QueueDiagnostic.GetExceptionText(exception));
                                            logVerbosity = LogVerbosity.Diagnostic;
                                        }

                                        lmgClient.CreateLogEntry(queueName, message, logVerbosity,
                                                                 MessageStatus.Pending, messageHandler.GetType().Name,
                                                                 diagText.ToString());
                                        string text = "Processing finished with result: \"Retry\"";
                                        lmgClient.WriteMessageLogEntry(queueName, message, LogVerbosity.Status, text);
                                    }
                                    else if (message.HandlerResult == HandlerResultType.Failed)
                                    {
                                        // Starts as "Failed" and is replaced by the first
                                        // exception's text, plus the retry count when there were
                                        // retries.
                                        StringBuilder diagTextLog = new StringBuilder("Failed");
                                        if (message.Exceptions.Count > 0)
                                        {
                                            diagTextLog.Clear();
                                            diagTextLog.Append(
                                                QueueDiagnostic.GetExceptionText(message.Exceptions.First()));
                                            if (message.NumberRetries > 0)
                                            {
                                                diagTextLog.Append(
                                                    string.Format("\nAbbruch nach {0} Fehlversuchen.",
                                                                  message.NumberRetries));
                                            }
                                        }

                                        lmgClient.CreateLogEntry(queueName, message, LogVerbosity.Diagnostic,
                                                                 MessageStatus.Failed, messageHandler.GetType().Name,
                                                                 "QueueWorker: " + diagTextLog);
                                        // LogExceptions writes every exception and clears the
                                        // list, so the call after a failed status switch logs only
                                        // its own text.
                                        LogExceptions(lmgClient, queueName, message,
                                                      "Processing finished with result: \"Failed\" ");
                                        // Changing the message to its failed status is attempted
                                        // once, and a failure is only logged.
                                        if (!lmgClient.SwitchMessageFailedStatus(queueName, message))
                                        {
                                            LogExceptions(lmgClient, queueName, message,
                                                          "Moving message to FailedIn failed");
                                        }
                                    }
                                    else if (message.HandlerResult == HandlerResultType.OutOfMemory)
                                    {
                                        // Logged like a failure, then marked pending and followed
                                        // by a controlled process exit requested to free memory.
                                        StringBuilder diagTextLog = new StringBuilder("OutOfMemory");
                                        if (message.Exceptions.Count > 0)
                                        {
                                            diagTextLog.Clear();
                                            diagTextLog.Append(
                                                QueueDiagnostic.GetExceptionText(message.Exceptions.First()));
                                        }

                                        lmgClient.CreateLogEntry(queueName, message, LogVerbosity.Diagnostic,
                                                                 MessageStatus.Failed, messageHandler.GetType().Name,
                                                                 "QueueWorker: " + diagTextLog);
                                        LogExceptions(lmgClient, queueName, message,
                                                      "Processing finished with result: \"OutOfMemory\". Restarting Process... ");
                                        lmgClient.CreateLogEntry(queueName, message, LogVerbosity.Status, MessageStatus.Pending, messageHandler.GetType().Name, "Neustart der Nachrichtenverarbeitung, um Speicher freizugeben.");
                                        Program.CriticalExitAsync(Program.KnownExitCode.ControlledOutOfMemoryShutDown, "Neustart der Nachrichtenverarbeitung, um Speicher freizugeben.");
                                    }
                                }

                                // Every locked message is unlocked here, whatever the read or
                                // handler result.
                                lmgClient.UnlockMessage(queueName, message);

                                // After an out-of-memory result the pass ends at once, so no
                                // further message is taken while the process shuts down.
                                if (message.HandlerResult == HandlerResultType.OutOfMemory)
                                {
                                    Thread.Yield();
                                    return;
                                }
                                TimeSpan calculationDuration = start - DateTime.Now;
                                TraceWorker.Trace(TraceEventType.Verbose,
                                                String.Format("QueueWorker: ({0}) processing finished with result \"{1}\"",
                                                              number, message.HandlerResult),
                                                "Message: {0} (Zeit: {1:mm}:{1:ss})", message.MessageId, calculationDuration);
                                // Exceptions still listed here were not cleared by LogExceptions,
                                // which only runs for Failed and OutOfMemory.
                                if(message.Exceptions.Count > 0)
                                TraceWorker.Trace(TraceEventType.Error,
                                                String.Format("QueueWorker: ({0}) error count {1}", number, message.Exceptions.Count),
                                                "Message: {0}", message.MessageId);
                            }

                            TraceMessages.Trace(TraceEventType.Information, message,
                                                "Ende der Verarbeitung mit Ergebnis \"{0}\"", message.HandlerResult.ToString());
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs the first matching handler synchronously for content the caller already holds, with
        /// an empty queue name. There is no lock, retry control, gateway logging or exception
        /// handling, so handler exceptions reach the caller.
        /// </summary>
        public static void HandleMessageManual(MessageDescription messageDescription, byte[] content,
                                               LMGClientConfiguration clientConfiguration)
        {
            // ReSharper disable UnusedVariable
            LMGClientProxy lmgClient = new LMGClientProxy(false);
            // ReSharper restore UnusedVariable

            foreach (IMessageHandlerInbound messageHandler in
                MessageHandlersInbound.GetMessageHandlers())
            {
                if (messageHandler.AreYou(messageDescription.MessageType))
                {
                    LMGMessage message = new LMGMessage(messageDescription.MessageId);
                    message.Description = messageDescription;
                    message.Content = content;

                    messageHandler.HandleMessage(message, String.Empty, clientConfiguration);
                    break;
                }
            }
        }

        /// <summary>
        /// Loads all client configurations, takes the first one whose OrganizationId matches and
        /// resolves its ImmediateIn and In queue names. The names and the configuration are stored
        /// only when both lookups succeed, so the list never holds just one queue.
        /// </summary>
        private bool Initialize()
        {
            bool initialized = false;
            LMGConfigProxy lmgConfig = new LMGConfigProxy(false);
            List<LMGClientConfiguration> configs = new List<LMGClientConfiguration>();

            if (lmgConfig.GetClientConfigurations(Guid.Empty, ref configs))
            {
                var config = configs.Where(c => c._OrganizationId.ToString("D") == _organizationId).FirstOrDefault();

                if (config != null)
                {
                    string queueImmediateIn = "";
                    string queueIn = "";
                    if (lmgConfig.GetQueueName(config._OrganizationId, config._KanzleiId, "ImmediateIn",
                                               ref queueImmediateIn) &&
                        lmgConfig.GetQueueName(config._OrganizationId, config._KanzleiId, "In", ref queueIn))
                    {
                        _queueNames.Add(queueImmediateIn);
                        _queueNames.Add(queueIn);
                        _clientConfiguration = config;
                        initialized = true;
                    }
                }
                else
                {
                    // Only a missing configuration is traced here; failed configuration or
                    // queue-name lookups just return false, which Start traces.
                    TraceWorker.Trace(TraceEventType.Error,
                                        "QueueWorker Initialize Fehler",
                                        "In {0} Configuration(s) kein Eintrag für OrganizationId {1} gefunden.", configs.Count, _organizationId);
                }
            }
            return initialized;
        }

        /// <summary>
        /// Catches and traces any handler exception so that one failing message does not end the
        /// pass. The outcome then is whatever HandlerResult the handler left on the message.
        /// </summary>
        private void HandleMessage(IMessageHandlerInbound messageHandler, LMGMessage message, string queueName)
        {
            if (messageHandler != null && message != null)
            {
                try
                {
                    TraceWorker.Trace(TraceEventType.Verbose, String.Format("Handler \"{0}\" start", messageHandler.GetType().Name), "Message: {0}", message.MessageId);
                    messageHandler.HandleMessage(message, queueName, _clientConfiguration);
                }
                catch (Exception exception)
                {
                    TraceWorker.TraceException(exception, message);
                }
            }
        }

        /// <summary>
        /// Appends each exception's text to one gateway log entry and traces each exception. It
        /// then clears the list so that later logging of the same message does not repeat them.
        /// </summary>
        private void LogExceptions(LMGClientProxy lmgClient, string queueName, LMGMessage message, string text)
        {
            foreach (Exception exception in message.Exceptions)
            {
                text += "\n" + QueueDiagnostic.GetExceptionText(exception);
                TraceMessages.TraceException(exception, message);
            }
            lmgClient.WriteMessageLogEntry(queueName, message, LogVerbosity.Diagnostic, text);
            message.Exceptions.Clear(); // manuell abgearbeitet
        }
    }
}
