/*
 * Hosts a set of WCF services in a console process until a line is entered or an external close
 * action arrives. Run reads service entries from the program arguments through ResolveServices,
 * builds an http or net.pipe address for each, then configures and opens a ServiceHost and keeps
 * the opened hosts in _serviceHosts. _stopRequested is shared by Run and StopAllServices: once it
 * is set, Run stops creating hosts and skips its own shutdown call. An external action named
 * close, delivered through ExecuteActionNotifier, is delayed three seconds by a timer; it then
 * closes all hosts, stops the worker and exits the process.
 */
using System;
using System.Data;
using System.Collections.Generic;
using System.IO;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Reflection;
using System.Diagnostics;
using System.Threading;
using SELBENOR.Foundation.Tools;
using SELBENOR.ServiceContract.Common;
using System.Linq;

namespace SELBENOR.ApplicationServer.ExeHost
{
    public class SELBENORServiceHost
    {
        public SELBENORServiceHost(string hostadresse, int port)
        {
            Hostadresse = hostadresse;
            Port = port;
        }
        public string Hostadresse
        {
            get;
            private set;
        }
        public int Port
        {
            get;
            private set;
        }
        /// <summary>
        /// Set by StopAllServices. Run checks it before configuring and before opening each host,
        /// so a shutdown during startup leaves later entries unopened.
        /// </summary>
        private bool _stopRequested = false;
        /// <summary>
        /// Holds only the hosts whose Open returned; StopAllServices closes these.
        /// </summary>
        private readonly List<ServiceHost> _serviceHosts = new List<ServiceHost>();
        /// <summary>
        /// Serializes the creation of the delayed action timers in
        /// ExecuteActionNotifier_ExecuteAction.
        /// </summary>
        private readonly object _lockObject = new object();

        /// <summary>
        /// Returns ControlledInternalShutDown after a normal stop and -1981 for an invalid address.
        /// After a timeout or communication error it waits for a console line and returns 0. Other
        /// exceptions, including the one for an unsupported protocol, leave the method.
        /// </summary>
        public int Run()
        {
            int exitCode = 0;

            // Subscribed before any host opens, so a close action can arrive while hosts are still
            // being created.
            ExecuteActionNotifier.ExecuteAction += new EventHandler<EventArgs<string>>(ExecuteActionNotifier_ExecuteAction);
            try
            {
                List<ServiceDescription> serviceDescriptions = ResolveServices();

                string adress = "http://" + Hostadresse + ":" + Port.ToString();
                if (!string.IsNullOrEmpty(Program.Arguments.OrganizationId))
                {
                    adress += "/" + Program.Arguments.OrganizationId;
                }

                // Create ServiceHost
                foreach (ServiceDescription serviceDescription in serviceDescriptions)
                {
                    if (_stopRequested)
                    {
                        break;
                    }

                    Type contractType = serviceDescription.ContractType;
                    Type implementationType = serviceDescription.ImplementationType;

                    // Uri
                    Uri uri = null;
                    if (serviceDescription.UriProtokoll == Uri.UriSchemeHttp)
                    {
                        if (!string.IsNullOrEmpty(Program.Arguments.OrganizationId))
                        {
                            uri = new Uri(string.Format("{0}://{1}:{2}/{3}/{4}",
                            serviceDescription.UriProtokoll, Hostadresse, Port,
                            Program.Arguments.OrganizationId,
                            serviceDescription.Url));
                          
                        }
                        else
                        {
                            uri = new Uri(string.Format("{0}://{1}:{2}/{3}", 
                            serviceDescription.UriProtokoll, Hostadresse, Port,serviceDescription.Url));
                        }
                    }
                    else if(serviceDescription.UriProtokoll == Uri.UriSchemeNetPipe)
                    {
                        if (!string.IsNullOrEmpty(Program.Arguments.OrganizationId))
                        {
                            uri = new Uri(string.Format("{0}://{1}/{2}/{3}", 
                            serviceDescription.UriProtokoll, Hostadresse, serviceDescription.Url,
                            Program.Arguments.OrganizationId));
                        }
                        else
                        {
                            uri = new Uri(string.Format("{0}://{1}/{2}", 
                            serviceDescription.UriProtokoll, Hostadresse, serviceDescription.Url));
                        }
                    }else
                    {
                        throw new InvalidExpressionException("Es werden nur die Protokolle net.pipe und http unterstützt....");
                    }

                    // ====================
                    // Service Host
                    // ====================
                    ServiceHost serviceHost = new ServiceHost(implementationType);
                    // The endpoint gets the absolute address, so the host is created without base
                    // addresses.
                    var endpoint = serviceHost.AddServiceEndpoint(contractType, serviceDescription.Binding, uri);

                    // Only web bindings get the REST behaviours and the authentication,
                    // cross-domain, concurrency and throttling settings; named-pipe endpoints skip
                    // this block.
                    if (serviceDescription.Binding is WebHttpBinding)
                    {
                        // Token Validierung einrichten
                        if (serviceDescription.SupportsCredentials)
                        {
                            serviceHost.Credentials.UserNameAuthentication.UserNamePasswordValidationMode = System.ServiceModel.Security.UserNamePasswordValidationMode.Custom;
                            // Basic credentials from clients are passed to SELBENORPwdValidator.
                            serviceHost.Credentials.UserNameAuthentication.CustomUserNamePasswordValidator = new SELBENORPwdValidator();
                        }

                        // create WebHttpBehavior
                        endpoint.Behaviors.Add(new WebHttpBehavior());
                        endpoint.Behaviors.Add(new CorsSupportBehavior());

                        var binding = endpoint.Binding as WebHttpBinding;
                        if (binding != null)
                        {
                            binding.AllowCookies = true; // for using session with some javascript framework like extjs
                            if (serviceDescription.SupportsCredentials)
                            {
                                // TransportCredentialOnly sends Basic credentials over the plain
                                // http scheme that these addresses use.
                                binding.Security.Mode = WebHttpSecurityMode.TransportCredentialOnly;
                                binding.Security.Transport.ClientCredentialType = HttpClientCredentialType.Basic;
                            }
                            else
                            {
                                // Request kommt von einer Webseite und wird an unseren Service weitergeleitet (Cross Domain...)
                                binding.CrossDomainScriptAccessEnabled = true;
                                binding.Security.Mode = WebHttpSecurityMode.None;
                            }
                        }

                        // foreach service type set a concurrency mode --> ConcurrencyMode.Multiple
                        // that makes the service more responseable
                        var serviceBehavior = serviceHost.Description.Behaviors.Where(x => x is ServiceBehaviorAttribute).FirstOrDefault() as ServiceBehaviorAttribute;
                        // Changed only if a ServiceBehaviorAttribute is present. PerCall creates a
                        // new service instance for each call, so Multiple concurrency shares no
                        // instance between calls. Calls are not marshalled to a captured
                        // synchronization context. The throttling added next caps concurrent calls
                        // and instances at 10.
                        if (serviceBehavior != null)
                        {
                            serviceBehavior.ConcurrencyMode = ConcurrencyMode.Multiple;
                            serviceBehavior.InstanceContextMode = InstanceContextMode.PerCall;
                            serviceBehavior.UseSynchronizationContext = false;
                        }

                        // concurrency zusätzich für maximale Anzahl der Sessions, Aufrufe und gleichzeitigen Instanzen einrichten
                        serviceHost.Description.Behaviors.Add(new ServiceThrottlingBehavior
                        {
                            MaxConcurrentCalls = 10, //Default Wert = 16
                            MaxConcurrentInstances = 10, //Default Wert = 26
                            MaxConcurrentSessions = 100 //Default Wert = 10
                        });

                    }

                    // Non-JSON services allow object graphs of any size and get a default metadata
                    // behaviour if none is configured; JSON services keep their defaults.
                    if (!serviceDescription.IsJsonEndpoint)
                    {
                        ServiceBehaviorAttribute sb = serviceHost.Description.Behaviors.Find<ServiceBehaviorAttribute>();
                        if (sb != null)
                        {
                            sb.MaxItemsInObjectGraph = Int32.MaxValue;
                        }

                        // reveal metadata
                        var metadataBehavior = serviceHost.Description.Behaviors.Find<ServiceMetadataBehavior>();
                        if (metadataBehavior == null)
                        {
                            metadataBehavior = new ServiceMetadataBehavior();
                            serviceHost.Description.Behaviors.Add(metadataBehavior);
                        }
                    }

                    //// keep exception details from the clients
                    var debugBehavior = serviceHost.Description.Behaviors.Find<ServiceDebugBehavior>();
                    // Only an existing debug behaviour is changed; none is added when it is
                    // absent.
                    if (debugBehavior != null)
                    {
                        debugBehavior.IncludeExceptionDetailInFaults = false;
                    }

                    Console.WriteLine("Published Service endpoint: {0}", uri.AbsolutePath);

                    // A stop requested while this host was being configured leaves it unopened and
                    // untracked, so StopAllServices never sees it.
                    if (_stopRequested)
                    {
                        break;
                    }
                    // Open ServiceHost
                    serviceHost.Open();
                    _serviceHosts.Add(serviceHost);
                }

                if (!_stopRequested)
                {
                    Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("The service is ready at " + adress));
                    Console.WriteLine("The service is ready at " + adress);
                    Console.WriteLine("Press <ENTER> to terminate service.");

                    // ReadLine returns null when standard input has reached its end, for example
                    // when redirected. The loop then polls every 10 seconds, and the process runs
                    // until the close action exits it. Any typed line, even an empty one, ends the
                    // wait.
                    while (Console.ReadLine() == null)
                    {
                        System.Threading.Thread.Sleep(10000);
                    }
                }

                //// Close ServiceHost
                if (!_stopRequested)
                {
                    // Skipped when a stop was already requested, because that caller closes the
                    // hosts itself.
                    StopAllServices();
                }
                // Reported for every path that gets here without an exception, including a host
                // loop cut short by _stopRequested.
                exitCode = (int)Program.KnownExitCode.ControlledInternalShutDown;
            }
            catch (TimeoutException timeoutEx)
            {
                Console.WriteLine(timeoutEx.Message);
                Console.ReadLine();
            }
            catch (CommunicationException ceptEx)
            {
                Console.WriteLine(ceptEx.Message);
                Console.ReadLine();
            }
            catch (UriFormatException uriEx)
            {
                Console.WriteLine(uriEx.Message);
                // Unlike timeouts and communication errors, an invalid address returns at once
                // with its own exit code and does not wait for input.
                exitCode = -1981;
            }
            return exitCode;
        }

        /// <summary>
        /// Each argument entry is a comma-separated list: contract type, contract assembly, service
        /// name, implementation type, implementation assembly, JSON flag and an optional
        /// credentials flag. Assembly file names are resolved against the entry assembly's
        /// directory. For "A.IFoo, A.dll, Foo, B.Foo, B.dll, false" the service is Foo on a named
        /// pipe with credentials off, because the credentials flag defaults to the JSON flag. An
        /// entry with fewer than six parts, an unparsable flag or a load failure is traced and
        /// skipped.
        /// </summary>
        private List<ServiceDescription> ResolveServices()
        {
            List<ServiceDescription> serviceDescriptions = new List<ServiceDescription>();
            foreach (string service in Program.Arguments.Services)
            {
                string[] parts = service.Split(new char[] { ',' });
                try
                {
                    string pathOfProgram = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                    string dllOfContract = Path.Combine(pathOfProgram, parts[1].Trim());
                    string contractType = parts[0].Trim();
                    string name = parts[2].Trim();
                    string implementationType = parts[3].Trim();
                    string dllOfImplementation = Path.Combine(pathOfProgram, parts[4].Trim());
                    bool isJsonEndpoint = Boolean.Parse(parts[5].Trim());
                    bool supportsCredentials = isJsonEndpoint;
                    // Only exactly seven parts read the seventh; with eight or more, the
                    // credentials flag stays equal to the JSON flag.
                    if (parts.Length == 7)
                    {
                        supportsCredentials = Boolean.Parse(parts[6].Trim());
                    }

                    // Entries with this name are dropped before any assembly is loaded and without
                    // a trace message.
                    if(name == "PortalMessageProcessing")
                    {
                        continue;
                    }

                    Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("load service", string.Format("ContractType={0}, ContractAssembly={1}, Name={2}, ImplementationType={3}, ImplementationAssembly={4}, IsJsonEndpoint={5}", contractType, dllOfContract, name, implementationType, dllOfImplementation, isJsonEndpoint)));

                    // An unknown type name throws, so the entry is traced and skipped like a failed load.
                    Type contract = Assembly.LoadFrom(dllOfContract).GetType(contractType, true);
                    Type implementation = Assembly.LoadFrom(dllOfImplementation).GetType(implementationType, true);
                    ServiceDescription serviceDescription = new ServiceDescription(name, implementation, contract);
                    serviceDescription.IsJsonEndpoint = isJsonEndpoint;
                    // JSON entries keep the constructor defaults of WebHttpBinding over http; the
                    // others switch to a named-pipe binding and the net.pipe scheme.
                    if (!isJsonEndpoint)
                    {
                        serviceDescription.Binding = BindingHelper.CreateNamedPipeBinding();
                        serviceDescription.UriProtokoll = Uri.UriSchemeNetPipe;
                    }
                    serviceDescription.SupportsCredentials = supportsCredentials;
                    serviceDescriptions.Add(serviceDescription);
                }
                catch (Exception ex)
                {
                    Traces.Default.TraceException(TraceEventType.Error, ExceptionMessage.Build("ResolveService failed " + service, "", ex));
                }
            }
            return serviceDescriptions;
        }


        /// <summary>
        /// Holds what Run needs to host one service. Url becomes the address path segment and is
        /// filled with the service name. The defaults describe a JSON http endpoint with
        /// credentials, which ResolveServices overrides for pipe services.
        /// </summary>
        class ServiceDescription
        {
            public ServiceDescription(string url, Type implementationType, Type contractType)
            {
                Url = url;
                ImplementationType = implementationType;
                ContractType = contractType;

                Binding = new WebHttpBinding();
                IsJsonEndpoint = true;
                // Equals Uri.UriSchemeHttp, which Run needs to build an http address; Run rejects
                // any scheme other than http and net.pipe.
                UriProtokoll = "http";
                SupportsCredentials = true;
            }

            public string Url { get; private set; }

            public Type ImplementationType { get; private set; }

            public Type ContractType { get; private set; }

            public Binding Binding { get; set; }

            public bool IsJsonEndpoint { get; set; }

            public string UriProtokoll { get; set; }

            public bool SupportsCredentials { get; set; }
        }

        /// <summary>
        /// Stoppt alle gestarteten Services.
        /// </summary>
        internal void StopAllServices()
        {
            // Set first, so a Run loop that is still creating hosts stops before opening more, and
            // Run then skips its own call here.
            _stopRequested = true;

            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("StopAllServices --> Start"));

            // Get Caller to this method
            var stackTrace = new StackTrace();
            // Frame 0 is this method, so frame 1 is the direct caller, such as Run or
            // TimerCallBack.
            var methodBase = stackTrace.GetFrame(1).GetMethod();
            if(methodBase != null)
            {
                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(string.Format("StopAllServices --> Called from {0}.{1}", methodBase.ReflectedType?.Name, methodBase.Name))); 
            }

            foreach (ServiceHost serviceHost in _serviceHosts)
            {
                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("StopAllServices", string.Format("Close ServiceHost Name={0}", serviceHost.BaseAddresses)));
                serviceHost.Close();
            }

            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build("StopAllServices --> End"));
        }

        /// <summary>
        /// Handles any action raised by ExecuteActionNotifier but only schedules it; the work runs
        /// three seconds later in TimerCallBack. The value is lowercased, so Close and CLOSE both
        /// select the shutdown.
        /// </summary>
        private void ExecuteActionNotifier_ExecuteAction(object sender, EventArgs<string> e)
        {
            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(string.Format("ExecuteActionNotifier_ExecuteAction --> Start Event={0}", e.Value)));

            lock (_lockObject)
            {
                Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(string.Format("ExecuteActionNotifier_ExecuteAction --> Enter Critical Section Event={0}", e.Value)));
                // Each event gets a new one-shot timer firing after 3 s, which its own callback
                // disposes.
                System.Threading.Timer timer = null;
                // The local variable is assigned long before the callback can fire 3 s later, so
                // the lambda sees the timer it has to dispose.
                timer = new System.Threading.Timer(state => TimerCallBack(timer, state), e.Value.ToLower(), 3000, Timeout.Infinite);
            }

            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(string.Format("ExecuteActionNotifier_ExecuteAction --> End Event={0}", e.Value)));
            
        }

        /// <summary>
        /// Runs on a thread-pool thread. Only the value close acts; any other value is traced and
        /// ignored. Hosts are closed first, then the worker is stopped, then the process exits with
        /// ControlledExternalShutDown, so Run's waiting loop never returns its own exit code.
        /// </summary>
        private void TimerCallBack(System.Threading.Timer timer, Object state)
        {
            // Drop the timer
            timer.Dispose();

            Traces.Default.Trace(TraceEventType.Information, TraceMessage.Build(string.Format("TimerCallBack ExecuteAction {0}", state.ToString())));

            if (state.ToString() == "close") {
                StopAllServices();

                Program.StopWorker();

                System.Environment.Exit((int)Program.KnownExitCode.ControlledExternalShutDown);
            }
        }
    }
}
