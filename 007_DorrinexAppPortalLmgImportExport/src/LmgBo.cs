namespace Dorrinex.Business.Portal.LmgImportExport
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Configuration;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.ServiceModel.Configuration;
    using System.Threading;
    using System.Xml.Linq;

    using Dorrinex.Service.MessageGateway.Contract;
    using Dorrinex.ServiceFoundation.LegacyApplicationHelper;

    using Ionic.Zip;

    /// <summary>
    /// The settings of the local message gateway as one gateway client's .config sees them: the
    /// gateway's dataset (client configurations, worker-services flag) under the scheduler data
    /// path, and the .config with the gateway's endpoints.
    /// </summary>
    public class LmgBo
    {
        private const string GatewayEndpointName = "LocalWin";
        private const string ClientConfigEndpointName = "SelfClientConfig";
        private const string ManagementEndpointName = "SelfMessageGatewayManagement";

        /// <summary>Entry names in a backup zip.</summary>
        private const string DatasetEntryName = "LocalGatewayDataset.xml";
        private const string AppConfigEntryName = "app.config";

        private readonly ServiceModelSectionGroup _serviceModel;

        /// <summary>Uses this program's own .config.</summary>
        public LmgBo()
            : this(null)
        {
        }

        /// <param name="appConfigFile">A gateway client's .config; null means this program's own.</param>
        public LmgBo(string appConfigFile)
        {
            this.LoadedAppConfigFile = Path.GetFullPath(appConfigFile ?? AppDomain.CurrentDomain.SetupInformation.ConfigurationFile);
            var configuration = ConfigurationManager.OpenMappedExeConfiguration(
                new ExeConfigurationFileMap { ExeConfigFilename = this.LoadedAppConfigFile },
                ConfigurationUserLevel.None);
            this._serviceModel = ServiceModelSectionGroup.GetSectionGroup(configuration);

            var gateway = this.FindEndpoint(GatewayEndpointName);
            if (gateway != null)
            {
                this.Host = gateway.Address.Host;
                this.Port = gateway.Address.Port;
            }
        }

        public string LoadedAppConfigFile { get; }

        /// <summary>Host of the gateway endpoint in the loaded .config; null when it has none.</summary>
        public string Host { get; }

        /// <summary>Port of the gateway endpoint in the loaded .config; null when it has none.</summary>
        public int? Port { get; }

        /// <summary>The gateway's dataset: <c>&lt;scheduler data path&gt;\LMQ\LocalData\LocalGatewayDataset.xml</c>.</summary>
        private static string DatasetFile => Path.Combine(ConfigValues.SchedulerDataPath, @"LMQ\LocalData", "LocalGatewayDataset.xml");

        public bool AreWorkerServicesEnabled()
        {
            return this.CallManagement(m => m.AreWorkerServicesEnabled());
        }

        public void EnableWorkerServices()
        {
            this.CallManagement(m => { m.EnableWorkerServices(); return true; });
        }

        public void DisableWorkerServices()
        {
            this.CallManagement(m => { m.DisableWorkerServices(); return true; });
        }

        /// <summary>The client configurations that the gateway serves.</summary>
        public ClientConfiguration[] GetClientConfigurations()
        {
            return this.Call<IClientConfiguration, ClientConfiguration[]>(ClientConfigEndpointName, c => c.GetConfigurations());
        }

        /// <summary>
        /// Sets the main system (client type) and its application data of one client configuration
        /// in the gateway's dataset and lets the gateway read it again.
        /// </summary>
        public void SetMainSystem(Guid queueId, string clientType, string applicationData)
        {
            var dataset = XDocument.Load(DatasetFile);
            var configuration = dataset.Root.Elements("ClientConfiguration").First(e => (Guid)e.Element("QueueId") == queueId);
            configuration.SetElementValue("ClientType", clientType);
            configuration.SetElementValue("ApplicationData", applicationData);
            dataset.Save(DatasetFile);
            this.CallManagement(m => { m.Restart(); return true; });
        }

        /// <summary>
        /// Writes the gateway's dataset and the loaded .config into <paramref name="file" />.
        /// </summary>
        /// <param name="create">true: a new zip; false: the entries are replaced in the existing zip.</param>
        /// <param name="disableWorkerServices">The gateway's worker services are disabled before the backup is taken.</param>
        /// <exception cref="NoCredentialsException">The dataset holds no client configuration.</exception>
        public void BackupAllLmgSettings(string file, bool create, bool disableWorkerServices)
        {
            if (!File.Exists(DatasetFile) || !XDocument.Load(DatasetFile).Root.Elements("ClientConfiguration").Any())
            {
                throw new NoCredentialsException();
            }

            if (disableWorkerServices)
            {
                this.DisableWorkerServices();
            }

            using (var zip = create ? new ZipFile() : ZipFile.Read(file))
            {
                zip.UpdateEntry(DatasetEntryName, File.ReadAllBytes(DatasetFile));
                zip.UpdateEntry(AppConfigEntryName, File.ReadAllBytes(this.LoadedAppConfigFile));
                zip.Save(file);
            }
        }

        /// <summary>
        /// Puts the dataset and the .config of a backup in place of the gateway's dataset and the
        /// loaded .config, then lets the gateway read its dataset again.
        /// </summary>
        /// <exception cref="ReplaceFilesIncompleteException">Some of the files could not be replaced.</exception>
        public void RestoreAllLmgSettings(string file)
        {
            var targets = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
            {
                { DatasetEntryName, DatasetFile },
                { AppConfigEntryName, this.LoadedAppConfigFile }
            };
            var failed = new List<string>();

            using (var zip = ZipFile.Read(file))
            {
                foreach (var target in targets)
                {
                    var entry = zip[target.Key];
                    try
                    {
                        using (var content = new MemoryStream())
                        {
                            entry.Extract(content);
                            Directory.CreateDirectory(Path.GetDirectoryName(target.Value));
                            File.WriteAllBytes(target.Value, content.ToArray());
                        }
                    }
                    catch (Exception)
                    {
                        failed.Add(target.Value);
                    }
                }
            }

            if (!failed.Contains(DatasetFile))
            {
                this.CallManagement(m => { m.Restart(); return true; });
            }

            if (failed.Any())
            {
                throw new ReplaceFilesIncompleteException(failed);
            }
        }

        private T CallManagement<T>(Func<IMessageGatewayManagement, T> call)
        {
            return this.Call(ManagementEndpointName, call);
        }

        /// <summary>
        /// Calls the gateway through the endpoint named <paramref name="endpointName" /> in the loaded .config.
        /// </summary>
        private TResult Call<TChannel, TResult>(string endpointName, Func<TChannel, TResult> call)
        {
            var endpoint = this.FindEndpoint(endpointName);
            if (endpoint == null)
            {
                throw new InvalidOperationException(string.Format("Der Endpunkt \"{0}\" fehlt in {1}.", endpointName, this.LoadedAppConfigFile));
            }

            // The endpoint's binding with its named configuration, as ChannelFactory would build it
            // from the program's own .config.
            var bindings = this._serviceModel.Bindings[endpoint.Binding];
            var binding = (Binding)Activator.CreateInstance(bindings.BindingType);
            bindings.ConfiguredBindings.FirstOrDefault(b => b.Name == endpoint.BindingConfiguration)?.ApplyConfiguration(binding);

            // Mono's WCF client completes a call through the caller's synchronization context at
            // times; on a WinForms thread, blocked in the call, that never comes: call without it.
            var context = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(null);
            var factory = new ChannelFactory<TChannel>(binding, new EndpointAddress(endpoint.Address));
            var channel = factory.CreateChannel();
            try
            {
                var result = call(channel);
                ((IClientChannel)channel).Close();
                factory.Close();
                return result;
            }
            catch
            {
                ((IClientChannel)channel).Abort();
                factory.Abort();
                throw;
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(context);
            }
        }

        private ChannelEndpointElement FindEndpoint(string name)
        {
            return this._serviceModel?.Client.Endpoints.Cast<ChannelEndpointElement>().FirstOrDefault(e => e.Name == name);
        }
    }
}
