/*
 * Runs one monitoring pass on a BackgroundWorker each time StartWorker succeeds: build the
 * instance configuration, report a completed restart, then either post status or fetch commands,
 * and execute any commands returned. StartWorker creates the shared HttpClient lazily and
 * StopWorker disposes it. The last-call timestamps survive between passes and choose which request
 * a pass makes. Commands whose names start with LMG go to CommandExecutor and get an OK result
 * posted; the others go to CommandRouter.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.Linq;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Threading.Tasks;

    using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model;

    using static Dorrinex.WorkerService.Monitoring.LMGMonitoring.Static;

    using AppSettings = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties.Settings;

    internal class RestClientWorker
    {
        /// <summary>
        /// Filled by MEF composition from the export named QueueThreadStarter.Arguments; if it
        /// stays null, the pass uses a null endpoint.
        /// </summary>
        [Import("QueueThreadStarter.Arguments")]
        public Implementation.MessageGatewayCommandLine Configuration { get; set; }
        private BackgroundWorker _worker;
        private HttpClient _client;
        /// <summary>
        /// Read once when the worker is built, so a later change of MonitoringUri only takes effect
        /// in a new instance.
        /// </summary>
        private string _monitoringBaseUrl = AppSettings.Default.MonitoringUri;
        private FileTransfer _fileTransfer;
        private long _interval;
        /// <summary>
        /// MinValue makes the elapsed time huge, so the first pass of an instance always makes a
        /// status call.
        /// </summary>
        private DateTime _lastStatusCall = DateTime.MinValue;
        private DateTime _lastCommandCall = DateTime.MinValue;
        private CommandRegistry commandRegistry = new CommandRegistry();
        public ServiceCalls _api = new ServiceCalls();

        public RestClientWorker()
        {
            Console.WriteLine(GetType().Namespace + " Start");
            _worker = new BackgroundWorker
            {
                WorkerSupportsCancellation = true,
            };
            // Wait ties the BackgroundWorker thread to the async pass, which is what makes the
            // IsBusy check in StartWorker an overlap guard.
            _worker.DoWork += (sender, e) => WorkerOnDoWork(sender, e).Wait();
        }

        private void InitHttpClient()
        {
            // Built once per start/stop cycle; StopWorker disposes and clears it, and the next
            // StartWorker creates a fresh client and FileTransfer.
            _client = new HttpClient();
            _client.BaseAddress = new Uri(_monitoringBaseUrl);
            _client.DefaultRequestHeaders.Accept.Clear();
            _client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
            _client.DefaultRequestHeaders.Authorization = AuthenticationHeaderValue.Parse("Basic BASIC_AUTH_CREDENTIALS_PLACEHOLDER");
            _fileTransfer = new FileTransfer(_monitoringBaseUrl);
        }


        public bool StartWorker(long interval)
        {
            TraceInformation("{0}.StartWorker: IsBusy={1}", GetType().Name, _worker.IsBusy);
            // The client is created even when the worker is busy and the call then returns false.
            if (_client == null)
            {
                InitHttpClient();
            }
            // A pass that is already running rejects the call, and its interval is left unchanged.
            if (!_worker.IsBusy)
            {
                _interval = interval;
                _worker.RunWorkerAsync();
                return true;
            }
            return false;
        }


        public void StopWorker()
        {
            TraceInformation("{0}.StopWorker", GetType().Name);
            if (_worker != null)
            {
                // Only sets CancellationPending; the running pass checks it between commands, not
                // during HTTP calls.
                _worker.CancelAsync();
            }
            if (_client != null)
            {
                _client.Dispose();
                _client = null;
            }
        }

        /// <summary>
        /// The BackgroundWorker waits for the whole run, so it stays busy until the run ends.
        /// Everything is caught inside.
        /// </summary>
        private async Task WorkerOnDoWork(object sender, DoWorkEventArgs doWorkEventArgs)
        {
            TimeSpan sleepTime = new TimeSpan(0, 0, (int)_interval);
            List<Command> commands = null;
            try
            {
                string endpoint = Configuration?.SecondaryEndpoint;

                IntegrationServiceConfiguration config = IntegrationServiceConfiguration.Create(endpoint, _interval);

                config.Properties.Add("CommandFetchSeconds", AppSettings.Default.CommandFetchSeconds.ToString());
                config.Properties.Add("LMGMonitoringInterval", AppSettings.Default.LMGMonitoringInterval.ToString());


                PrintInfos(config);
                TraceInformation("WorkerOnDoWork: Last Status {0}  Last Command {1}", _lastStatusCall, _lastCommandCall);

                //Restart
                Guid id = InternalCommands.ReadRestartFile();
                // The restart marker is deleted right after reading, so if posting the restart
                // result fails it is not retried on a later pass.
                InternalCommands.DeleteRestartFile();
                if (id != Guid.Empty)
                {
                    try
                    {
                        await _api.CommandResultServiceAsync(new CommandResult { CommandId = id, Content = $"{{ \"result\" : \"restarted\" }}", ProcessedOn = DateTime.Now });
                    }
                    catch (Exception ex)
                    {
                        TraceInformation(ex.ToString());
                    }
                }

                #region Monitoring Call
                // Status calls take priority, and a pass makes at most one of the two calls. With
                // the defaults of 14400 s and 180 s, a pass 1000 s after the last status call and
                // 200 s after the last fetch fetches commands; one 15000 s after the last status
                // call posts status instead.
                if ((DateTime.Now - _lastStatusCall).TotalSeconds > AppSettings.Default.LMGMonitoringInterval)
                {
                    // The timestamp is set before the call, so a failed or null reply still waits
                    // a full interval before the next status call.
                    _lastStatusCall = DateTime.Now;
                    var conf = await StatusServiceAsync(config);
                    commands = conf?.Commands;
                }
                else if ((DateTime.Now - _lastCommandCall).TotalSeconds > AppSettings.Default.CommandFetchSeconds)
                {
                    CommandContainer request = new CommandContainer();
                    // Value on a null InstanceId throws InvalidOperationException, which the outer
                    // catch traces, ending the pass.
                    request.InstanceId = config.InstanceId.Value;

                    _lastCommandCall = DateTime.Now;
                    var reply = await CommandServiceAsync(request);
                    if (reply != null)
                    {
                        commands = reply.Commands;
                    }
                }
                #endregion
                #region Commands
                if (commands != null && commands.Any())
                {
                    CommandRouter router = new CommandRouter();

                    foreach (var c in commands)
                    {
                        TraceInformation($"Command received: {c.Name} || {c.CommandId} || {c.Parameters}");
                        // Set before the cancellation check, so after a cancel
                        // InternalCommands.CommandId holds the Id of a command that was not
                        // executed.
                        InternalCommands.CommandId = c.CommandId;
                        if (_worker.CancellationPending)
                        {
                            break;
                        }
                        // The prefix check ignores case, so lmg and LMG names both take this
                        // branch; a null Name throws and ends the pass.
                        if (c.Name.StartsWith("LMG", StringComparison.InvariantCultureIgnoreCase))
                        {
                            var executor = new CommandExecutor(_fileTransfer, config.InstanceId.Value);
                            // Execute runs outside the try below, so an exception from it skips
                            // the OK result and ends the whole pass through the outer catch,
                            // leaving the remaining commands unprocessed.
                            executor.Execute(c);
                            try
                            {
                                var result = new CommandResult { CommandId = c.CommandId, Content = $"{{ \"result\" : \"OK\" }}", ProcessedOn = DateTime.Now };
                                await _api.CommandResultServiceAsync(result);
                            }
                            catch (Exception ex)
                            {
                                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
                            }
                        }
                        else
                        {
                            router.TryExecute(c);
                        }
                    }
                }
                #endregion
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }
        }

        /// <summary>
        /// Only TaskCanceledException is caught here, so other errors end the run in
        /// WorkerOnDoWork. A non-JSON reply, or one without a Content-Type header, gives null.
        /// </summary>
        private async Task<IntegrationServiceConfiguration> StatusServiceAsync(IntegrationServiceConfiguration config)
        {
            TraceInformation("{0}.StatusServiceAsync URL={1}", GetType().Name, _client.BaseAddress.OriginalString);
            try
            {
                HttpResponseMessage response = await _client.PostAsJsonAsync("status", config);
                TraceInformation("HttpResponse: StatusCode={0}", response.StatusCode);
                // The status code is not checked, so a JSON body from an error response is still
                // deserialized; charset parameters do not affect the media-type match.
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    return await response.Content.ReadAsAsync<IntegrationServiceConfiguration>();
                }
            }
            catch (TaskCanceledException ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }

            return null;
        }
        private async Task<CommandContainer> CommandServiceAsync(CommandContainer request)
        {
            TraceInformation("{0}.CommandServiceAsync URL={1}", GetType().Name, _client.BaseAddress.OriginalString);
            try
            {
                // Only the instance Guid is posted, serialized as a bare JSON string rather than
                // the whole container.
                HttpResponseMessage response = await _client.PostAsJsonAsync("commandfetch", request.InstanceId);
                TraceInformation("HttpResponse: StatusCode={0}", response.StatusCode);
                // Same rule as the status call: non-JSON replies give null, and exceptions other
                // than TaskCanceledException reach the outer catch in WorkerOnDoWork.
                if (response.Content.Headers.ContentType?.MediaType == "application/json")
                {
                    return await response.Content.ReadAsAsync<CommandContainer>();
                }
            }
            catch (TaskCanceledException ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, ex.ToString());
            }

            return null;
        }

        private void PrintInfos(IntegrationServiceConfiguration config)
        {
            Console.WriteLine(GetType().Namespace + " InstanceID={0}", config.InstanceId);
            TraceInformation("InstanceID={0}", config.InstanceId);
            TraceInformation("InstanceKey={0}", ServiceFoundation.LegacyApplicationHelper.InstanceID.Key);
            TraceInformation("SecurityURL={0}", config.SecurityTokenURL);
            TraceInformation("EndpointURL={0}", config.EndpointURL);
        }
    }
}
