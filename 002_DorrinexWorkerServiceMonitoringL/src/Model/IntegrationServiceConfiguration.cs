/*
 * Builds a monitoring snapshot of this worker installation: version, customer number, license,
 * activation flag, machine and client data, queue statistics and gateway credentials, plus the
 * endpoint and token-issuer URLs read from the gateway's channel factory. Create runs Fill, which
 * reads settings and calls local WCF services in a fixed order because later steps use earlier
 * results: queues come from the client configs, and credentials from the first queue's name.
 * Developer mode swaps the activation flag, license, credentials and instance id for fixed values.
 * The public constructor instead takes all values directly, rejects missing required ones and
 * stamps a fresh StatusId and CreationDate, while Equals and GetHashCode compare member by member.
 */
using Dorrinex.Service.MessageGateway.Contract;
using Dorrinex.ServiceFoundation.LegacyApplicationHelper;
using Dorrinex.WorkerService.MessageGateway.ImplementationLocal;
using Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.ServiceModel.Security.Tokens;
using System.Text;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using Settings = Dorrinex.WorkerService.Monitoring.LMGMonitoring.Properties.Settings;

    /// <summary>
    /// With DataContract on the class, contract-aware serializers, Json.NET in ToJson included,
    /// write only the DataMember properties, so EndpointURL and SecurityTokenURL stay out of the
    /// output.
    /// </summary>
    [DataContract()]
    public class IntegrationServiceConfiguration : IEquatable<IntegrationServiceConfiguration>, IValidatableObject
    {
        /// <summary>
        /// Set by SaveInfos from the gateway factory's endpoint address during Create; stays null
        /// in developer mode because GetCredentials returns before SaveInfos runs.
        /// </summary>
        public string EndpointURL { get; set; }

        /// <summary>
        /// Issuer address of the first endorsing issued-token parameter on the gateway binding;
        /// stays null when the binding is not a CustomBinding or lacks that element.
        /// </summary>
        public string SecurityTokenURL { get; set; }

        /// <summary>
        /// Goes through the protected parameterless constructor, so none of the public
        /// constructor's null checks run, StatusId ends up null and CreationDate is never set.
        /// </summary>
        public static IntegrationServiceConfiguration Create(string endpoint, long interval)
        {
            var o = new IntegrationServiceConfiguration();

            o.Fill(endpoint, interval);

            return o;
        }
        /// <summary>
        /// Order matters: Queue.Create needs ClientConfigs, GetCredentials needs Queues, and the
        /// customer-number prefix at the end needs both ClientConfigs and the licensed number read
        /// first.
        /// </summary>
        private void Fill(string endpoint, long interval)
        {
            // Read from the running process's main module, so it reports the host executable's
            // file version.
            this.VersionNumber = Process.GetCurrentProcess().MainModule.FileVersionInfo.FileVersion;
            this.CustomerNumber = Licensing.CustomerNumber;
            this.LicenseInfo = GetLicenseInfo();
            this.IsActive = AreWorkerServicesEnabled();
            // The long is narrowed to int before it lands in the long? property, so only values
            // inside the int range keep their value.
            this.CallbackInterval = (int)interval;
            this.ComputerInfo = ComputerInfo.Create();
            this.ClientConfigs = ClientConfig.Create();
            this.Queues = Queue.Create(this.ClientConfigs);
            this.Commands = new List<Command>();
            this.Properties = new Properties();

            // Also fills EndpointURL and SecurityTokenURL as a side effect through SaveInfos.
            this.Credentials = GetCredentials(this.Queues, endpoint);

            // Explicitly null on this path; only the public constructor assigns a new StatusId.
            this.StatusId = null;

            // In developer mode every snapshot carries the same fixed id instead of the calculated
            // one.
            if (Settings.Default.DeveloperMode)
            {
                this.InstanceId = Guid.Parse("11111111-1111-1111-1111-111111111111");
            }
            else
            {
                this.InstanceId = global::Dorrinex.ServiceFoundation.LegacyApplicationHelper.InstanceID.Calculate();
            }

            // Only the first client config decides the prefix; with no configs, or a first config
            // without a ClientType, the customer number stays as licensed.
            if (this.ClientConfigs != null && this.ClientConfigs.Any())
            {
                var clientType = this.ClientConfigs.First().ClientType;
                if(clientType.HasValue)
                {
                    switch (clientType.Value)
                    {
                        // Client types without their own case keep the number without a prefix.
                        default:
                            break;
                        case ClientConfig.ClientTypeEnum.DORRINEX:
                            // Example: licensed number 12345 becomes "A12345"; a null licensed
                            // number becomes just "A".
                            this.CustomerNumber = "A" + this.CustomerNumber;
                            break;
                        case ClientConfig.ClientTypeEnum.Akte:
                            this.CustomerNumber = "T" + this.CustomerNumber;
                            break;
                        case ClientConfig.ClientTypeEnum.SBS:
                            // The INI fallback runs only when licensing gave no number; a line
                            // "KDNr=4711" yields "S4711", while no file or no matching line yields
                            // just "S".
                            if(string.IsNullOrWhiteSpace(this.CustomerNumber))
                            {
                                this.CustomerNumber = this.GetCustomerNumberSBS(this.ClientConfigs.First());
                            }
                            this.CustomerNumber = "S" + this.CustomerNumber;
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Returns false in developer mode, null when the management service cannot be reached or
        /// throws, and otherwise the service's own answer.
        /// </summary>
        private bool? AreWorkerServicesEnabled()
        {
            if (Settings.Default.DeveloperMode)
            {
                return false;
            }

            bool? value = null;
            // The endpoint is looked up by the name "SelfMessageGatewayManagement" in the
            // application's WCF client configuration.
            var factory = new ChannelFactory<IMessageGatewayManagement>("SelfMessageGatewayManagement");
            bool success = false;
            IMessageGatewayManagement channel = null;
            try
            {
                channel = factory.CreateChannel();
                value = channel.AreWorkerServicesEnabled();
                ((IClientChannel)channel).Close();
                // Set only after Close returns, so a Close that throws still leads to Abort in the
                // finally block.
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error retrieving information AreWorkerServicesEnabled: {0}", ex);
                value = null;
            }
            finally
            {
                // A failed channel is aborted rather than closed, since Close on a faulted WCF
                // channel throws; skipped when CreateChannel itself failed and channel is still
                // null.
                if (!success && channel != null)
                {
                    ((IClientChannel)channel).Abort();
                }
            }

            return value;
        }

        /// <summary>
        /// Returns "user||password" from the cached gateway factory's username credential, "" when
        /// none is set, or a fixed dummy string in developer mode.
        /// </summary>
        private string GetCredentials(List<Queue> queues, string endpoint)
        {
            if(Settings.Default.DeveloperMode)
            {
                return "devmodedummy";
            }

            // The first 36 characters of the first queue's name pick the cached factory; with a
            // null or empty queue list the whole chain yields null.
            var serviceQueue = queues?.FirstOrDefault()?.Name.Substring(0, 36);

            ChannelFactory<IMessageGateway> channelFactory = ChannelFactoryCache.GetFactory<IMessageGateway>(endpoint, serviceQueue);
            // Records the endpoint and token-issuer URLs from the same factory before its
            // credentials are read.
            this.SaveInfos(channelFactory);

            UserNamePasswordClientCredential credential = channelFactory?.Credentials?.UserName;
            if (credential != null)
            {
                // Example: user "svc" with password "pw" gives "svc||pw".
                return string.Format("{0}||{1}", credential.UserName, credential.Password);
            }

            return "";
        }

        /// <summary>
        /// Uses the second licensing key only when the first is null, empty or whitespace; that
        /// fallback may itself be null.
        /// </summary>
        private string GetLicenseInfo()
        {
            if (Settings.Default.DeveloperMode)
            {
                return "developermode";
            }

            string value = Licensing.LicenseKey;
            if (string.IsNullOrWhiteSpace(value))
            {
                value = Licensing.LicenseKey10it;
            }

            return value;
        }

        /// <summary>
        /// Reads the customer number from a fixed INI file in the client's data path; returns ""
        /// for a null config, blank path, missing file, no matching line or any read error, which
        /// is only traced.
        /// </summary>
        private string GetCustomerNumberSBS(ClientConfig clientConfig)
        {
            
            if (clientConfig != null && !string.IsNullOrWhiteSpace(clientConfig.DataPath))
            {
                try
                {
                    string iniFile = Path.Combine(clientConfig.DataPath, "SBSLOHN.INI");
                    if (File.Exists(iniFile))
                    {
                        using (StreamReader reader = new StreamReader(iniFile))
                        {
                            while (!reader.EndOfStream)
                            {
                                string line = reader.ReadLine();

                                // The prefix match ignores case: "kdnr=123" and "KDNr=123" both
                                // yield "123".
                                if (line.StartsWith("KDNr=", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    // Only the leading key is removed. Only the first matching
                                    // line is used.
                                    return line.Substring("KDNr=".Length);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Static.TraceInformation("GetCustomerNumberSBS failed: " + ex);
                }
            }

            return "";
        }

        /// <summary>
        /// Fills the two URL properties only while at least one is empty; once both hold values,
        /// later calls read nothing.
        /// </summary>
        private void SaveInfos(ChannelFactory<IMessageGateway> channelFactory)
        {
            // Either one being empty triggers a read, so EndpointURL can be overwritten even when
            // only SecurityTokenURL was missing.
            if (string.IsNullOrEmpty(this.EndpointURL) || string.IsNullOrEmpty(this.SecurityTokenURL))
            {
                if (channelFactory != null && channelFactory.Endpoint != null)
                {
                    this.EndpointURL = channelFactory.Endpoint.Address.ToString();

                    // Only a CustomBinding is searched for the token issuer; other binding types
                    // leave SecurityTokenURL unchanged.
                    if (channelFactory.Endpoint.Binding is CustomBinding binding)
                    {
                        TransportSecurityBindingElement transportSecurityBindingElement = binding.Elements.Find<TransportSecurityBindingElement>();

                        // Each link is checked so bindings without transport security or endorsing
                        // tokens just skip the issuer lookup.
                        if (transportSecurityBindingElement != null &&
                            transportSecurityBindingElement.EndpointSupportingTokenParameters != null &&
                            transportSecurityBindingElement.EndpointSupportingTokenParameters.Endorsing != null &&
                            transportSecurityBindingElement.EndpointSupportingTokenParameters.Endorsing.Any())
                        {
                            // Only the first endorsing token is looked at; if it is not an
                            // issued-token parameter the issuer URL stays unset.
                            var issuedSecurity = transportSecurityBindingElement.EndpointSupportingTokenParameters.Endorsing.First() as IssuedSecurityTokenParameters;

                            if (issuedSecurity != null)
                            {
                                this.SecurityTokenURL = issuedSecurity.IssuerAddress.ToString();
                            }
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Used by Json.NET for deserialization and by Create; it runs no checks, so deserialized
        /// instances may lack the required values.
        /// </summary>
        [JsonConstructor]
        protected IntegrationServiceConfiguration() { }

        /// <summary>
        /// Builds a snapshot from known values: five properties are required, the rest may be null.
        /// </summary>
        public IntegrationServiceConfiguration(Guid? InstanceId = default(Guid?),
            string VersionNumber = null,
            string CustomerNumber = null,
            string LicenseInfo = null,
            bool? IsActive = default(bool?),
            long? CallbackInterval = default(long?),
            string Credentials = null,
            ComputerInfo ComputerInfo = null,
            List<ClientConfig> ClientConfigs = null,
            List<Queue> Queues = null,
            List<Command> Commands = null,
            Properties Properties = null)
        {
            // Required values are checked in declaration order, and the first null one throws with
            // that property's name.
            if (InstanceId == null)
            {
                throw new InvalidDataException("InstanceId is a required property for IntegrationServiceConfiguration and cannot be null");
            }
            this.InstanceId = InstanceId;

            if (VersionNumber == null)
            {
                throw new InvalidDataException("VersionNumber is a required property for IntegrationServiceConfiguration and cannot be null");
            }
            this.VersionNumber = VersionNumber;

            if (CustomerNumber == null)
            {
                throw new InvalidDataException("CustomerNumber is a required property for IntegrationServiceConfiguration and cannot be null");
            }
            this.CustomerNumber = CustomerNumber;

            if (LicenseInfo == null)
            {
                throw new InvalidDataException("LicenseInfo is a required property for IntegrationServiceConfiguration and cannot be null");
            }
            this.LicenseInfo = LicenseInfo;

            if (CallbackInterval == null)
            {
                throw new InvalidDataException("CallbackInterval is a required property for IntegrationServiceConfiguration and cannot be null");
            }
            this.CallbackInterval = CallbackInterval;

            // Optional members are stored exactly as given, null included.
            this.IsActive = IsActive;
            this.Credentials = Credentials;
            this.ComputerInfo = ComputerInfo;
            this.ClientConfigs = ClientConfigs;
            this.Queues = Queues;
            this.Commands = Commands;
            this.Properties = Properties;

            // Each construction makes a new StatusId and timestamp, so two instances built from
            // identical arguments are never Equal.
            this.StatusId = Guid.NewGuid();
            this.CreationDate = DateTime.Now;
        }

        /// <summary>
        /// EmitDefaultValue = false here and on the members below leaves null values out of the
        /// serialized output instead of writing them as null.
        /// </summary>
        [DataMember(Name = "StatusId", EmitDefaultValue = false)]
        public Guid? StatusId { get; private set; }

        /// <summary>
        /// Set from DateTime.Now in the public constructor, so it holds local time, not UTC.
        /// </summary>
        [DataMember(Name = "CreationDate", EmitDefaultValue = false)]
        public DateTime? CreationDate { get; private set; }

        [DataMember(Name = "InstanceId", EmitDefaultValue = false)]
        public Guid? InstanceId { get; set; }

        [DataMember(Name = "VersionNumber", EmitDefaultValue = false)]
        public string VersionNumber { get; set; }

        [DataMember(Name = "CustomerNumber", EmitDefaultValue = false)]
        public string CustomerNumber { get; set; }

        [DataMember(Name = "LicenseInfo", EmitDefaultValue = false)]
        public string LicenseInfo { get; set; }

        [DataMember(Name = "IsActive", EmitDefaultValue = false)]
        public bool? IsActive { get; set; }

        [DataMember(Name = "CallbackInterval", EmitDefaultValue = false)]
        public long? CallbackInterval { get; set; }

        [DataMember(Name = "Credentials", EmitDefaultValue = false)]
        public string Credentials { get; set; }

        [DataMember(Name = "ComputerInfo", EmitDefaultValue = false)]
        public ComputerInfo ComputerInfo { get; set; }

        [DataMember(Name = "ClientConfigs", EmitDefaultValue = false)]
        public List<ClientConfig> ClientConfigs { get; set; }

        [DataMember(Name = "Queues", EmitDefaultValue = false)]
        public List<Queue> Queues { get; set; }

        [DataMember(Name = "Commands", EmitDefaultValue = false)]
        public List<Command> Commands { get; set; }

        [DataMember(Name = "Properties", EmitDefaultValue = false)]
        public Properties Properties { get; set; }

        /// <summary>
        /// List members are appended via List&lt;T&gt;.ToString, which prints the list's type name
        /// rather than its items.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder();
            sb.Append("class IntegrationServiceConfiguration {\n");
            sb.Append("  StatusId: ").Append(this.StatusId).Append("\n");
            sb.Append("  CreationDate: ").Append(this.CreationDate).Append("\n");
            sb.Append("  InstanceId: ").Append(this.InstanceId).Append("\n");
            sb.Append("  VersionNumber: ").Append(this.VersionNumber).Append("\n");
            sb.Append("  CustomerNumber: ").Append(this.CustomerNumber).Append("\n");
            sb.Append("  LicenseInfo: ").Append(this.LicenseInfo).Append("\n");
            sb.Append("  IsActive: ").Append(this.IsActive).Append("\n");
            sb.Append("  CallbackInterval: ").Append(this.CallbackInterval).Append("\n");
            sb.Append("  Credentials: ").Append(this.Credentials).Append("\n");
            sb.Append("  ComputerInfo: ").Append(this.ComputerInfo).Append("\n");
            sb.Append("  ClientConfig: ").Append(this.ClientConfigs).Append("\n");
            sb.Append("  Queues: ").Append(this.Queues).Append("\n");
            sb.Append("  Commands: ").Append(this.Commands).Append("\n");
            sb.Append("  Properties: ").Append(this.Properties).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Serializes through Json.NET with indentation; the DataContract attributes decide which
        /// properties appear.
        /// </summary>
        public string ToJson()
        {
            return JsonConvert.SerializeObject(this, Formatting.Indented);
        }

        public override bool Equals(object obj)
        {
            return this.Equals(obj as IntegrationServiceConfiguration);
        }

        /// <summary>
        /// Member-by-member comparison: identical references or both null count as equal, strings
        /// compare by value, lists compare element by element with SequenceEqual, and ComputerInfo
        /// and Properties use their own Equals.
        /// </summary>
        public bool Equals(IntegrationServiceConfiguration other)
        {
            if (other == null)
            {
                return false;
            }

            return
                (
                    this.StatusId == other.StatusId ||
                    this.StatusId != null &&
                    this.StatusId.Equals(other.StatusId)
                ) &&
                (
                    this.CreationDate == other.CreationDate ||
                    this.CreationDate != null &&
                    this.CreationDate.Equals(other.CreationDate)
                ) &&
                (
                    this.InstanceId == other.InstanceId ||
                    this.InstanceId != null &&
                    this.InstanceId.Equals(other.InstanceId)
                ) &&
                (
                    this.VersionNumber == other.VersionNumber ||
                    this.VersionNumber != null &&
                    this.VersionNumber.Equals(other.VersionNumber)
                ) &&
                (
                    this.CustomerNumber == other.CustomerNumber ||
                    this.CustomerNumber != null &&
                    this.CustomerNumber.Equals(other.CustomerNumber)
                ) &&
                (
                    this.LicenseInfo == other.LicenseInfo ||
                    this.LicenseInfo != null &&
                    this.LicenseInfo.Equals(other.LicenseInfo)
                ) &&
                (
                    this.IsActive == other.IsActive ||
                    this.IsActive != null &&
                    this.IsActive.Equals(other.IsActive)
                ) &&
                (
                    this.CallbackInterval == other.CallbackInterval ||
                    this.CallbackInterval != null &&
                    this.CallbackInterval.Equals(other.CallbackInterval)
                ) &&
                (
                    this.Credentials == other.Credentials ||
                    this.Credentials != null &&
                    this.Credentials.Equals(other.Credentials)
                ) &&
                (
                    this.ComputerInfo == other.ComputerInfo ||
                    this.ComputerInfo != null &&
                    this.ComputerInfo.Equals(other.ComputerInfo)
                ) &&
                (
                    this.ClientConfigs == other.ClientConfigs ||
                    this.ClientConfigs != null &&
                    this.ClientConfigs.SequenceEqual(other.ClientConfigs)
                ) &&
                (
                    this.Queues == other.Queues ||
                    this.Queues != null &&
                    this.Queues.SequenceEqual(other.Queues)
                ) &&
                (
                    this.Commands == other.Commands ||
                    this.Commands != null &&
                    this.Commands.SequenceEqual(other.Commands)
                ) &&
                (
                    this.Properties == other.Properties ||
                    this.Properties != null &&
                    this.Properties.Equals(other.Properties)
                );
        }

        /// <summary>
        /// Seeds with 41, then for each non-null member multiplies by 59 and adds its hash,
        /// wrapping on overflow; with only StatusId set the result is 41 * 59 + its hash = 2419 +
        /// that hash. Null members are skipped entirely.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                int hash = 41;
                if (this.StatusId != null)
                    hash = hash * 59 + this.StatusId.GetHashCode();
                if (this.CreationDate != null)
                    hash = hash * 59 + this.CreationDate.GetHashCode();
                if (this.InstanceId != null)
                    hash = hash * 59 + this.InstanceId.GetHashCode();
                if (this.VersionNumber != null)
                    hash = hash * 59 + this.VersionNumber.GetHashCode();
                if (this.CustomerNumber != null)
                    hash = hash * 59 + this.CustomerNumber.GetHashCode();
                if (this.LicenseInfo != null)
                    hash = hash * 59 + this.LicenseInfo.GetHashCode();
                if (this.IsActive != null)
                    hash = hash * 59 + this.IsActive.GetHashCode();
                if (this.CallbackInterval != null)
                    hash = hash * 59 + this.CallbackInterval.GetHashCode();
                if (this.Credentials != null)
                    hash = hash * 59 + this.Credentials.GetHashCode();
                if (this.ComputerInfo != null)
                    hash = hash * 59 + this.ComputerInfo.GetHashCode();
                if (this.ClientConfigs != null)
                    hash = hash * 59 + this.ClientConfigs.GetHashCode();
                if (this.Queues != null)
                    hash = hash * 59 + this.Queues.GetHashCode();
                if (this.Commands != null)
                    hash = hash * 59 + this.Commands.GetHashCode();
                if (this.Properties != null)
                    hash = hash * 59 + this.Properties.GetHashCode();
                return hash;
            }
        }

        /// <summary>
        /// Adds no rules of its own, so IValidatableObject validation never reports errors for this
        /// type.
        /// </summary>
        public IEnumerable<ValidationResult> Validate(ValidationContext validationContext)
        {
            yield break;
        }
    }
}
