namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;
    using System.ComponentModel.DataAnnotations;
    using System.Runtime.Serialization;
    using Newtonsoft.Json;
    using Dorrinex.Service.MessageGateway.Contract;
    using System.ServiceModel;
    using System.IO;

    /// <summary>
    /// ClientConfig
    /// </summary>
    [DataContract]
    public class ClientConfig : IEquatable<ClientConfig>, IValidatableObject
    {
        /// <summary>
        /// Reads client configurations over WCF using the endpoint configuration
        /// "SelfClientConfig". On error it returns what was read so far: empty if the call failed,
        /// full if only Close failed.
        /// </summary>
        private static List<ClientConfiguration> GetClientConfigurations()
        {
            List<ClientConfiguration> list = new List<ClientConfiguration>();

            var channelFactory = new ChannelFactory<IClientConfiguration>("SelfClientConfig");

            bool success = false;
            IClientConfiguration channel = null;
            try
            {
                channel = channelFactory.CreateChannel();
                var clientConfigs = channel.GetConfigurations();
                list.AddRange(clientConfigs);
                ((IClientChannel)channel).Close();
                // Set only after Close, so a failed Close also leads to Abort, since a faulted
                // channel cannot be closed.
                success = true;
            }
            catch (Exception ex)
            {
                Static.Trace.TraceEvent(TraceEventType.Error, 0, "Error reading ClientConfigurations: "+ex);
            }
            finally
            {
                if (!success)
                {
                    (channel as IClientChannel)?.Abort();
                }
            }
            return list;
        }

        /// <summary>
        /// In DeveloperMode this returns an empty list without contacting the gateway. Gateway
        /// errors also give an empty list rather than an exception.
        /// </summary>
        public static List<ClientConfig> Create()
        {
            List<ClientConfig> list = new List<ClientConfig>();
            if (LMGMonitoring.Properties.Settings.Default.DeveloperMode)
            {
                return list;
            }
            foreach (var clientConfig in GetClientConfigurations())
            {
                var item = new ClientConfig();
                item.Fill(clientConfig);
                list.Add(item);
            }
            return list;
        }

        /// <summary>
        /// Maps the gateway's type names, ignoring case. Akte, Tsenit and Csplus all become Akte,
        /// and SBS and SBSLohn become SBS. Any other name leaves ClientType null. ClientType on the
        /// source must not be null.
        /// </summary>
        private void Fill(ClientConfiguration config)
        {
            Id1 = config.Id1;
            Id2 = config.Id2;
            QueueId = config.QueueId;
            URL = config.Url;
            if (config.ClientType.Equals("DORRINEX", StringComparison.InvariantCultureIgnoreCase))
            {
                ClientType = ClientTypeEnum.DORRINEX;
            }
            else if (config.ClientType.Equals("Akte", StringComparison.InvariantCultureIgnoreCase)
                || config.ClientType.Equals("Tsenit", StringComparison.InvariantCultureIgnoreCase)
                || config.ClientType.Equals("Csplus", StringComparison.InvariantCultureIgnoreCase))
            {
                ClientType = ClientTypeEnum.Akte;
            }
            else if (config.ClientType.Equals("SBS", StringComparison.InvariantCultureIgnoreCase)
                || config.ClientType.Equals("SBSLohn", StringComparison.InvariantCultureIgnoreCase))
            {
                ClientType = ClientTypeEnum.SBS;
                // Every "DataPath=" is removed, so "DataPath=D:\Data" gives "D:\Data".
                string dataDirectory = config.ApplicationData.Replace("DataPath=", "");
                try
                {
                    // DataPath is set only when the directory exists on this machine; otherwise it
                    // stays null.
                    if (!String.IsNullOrWhiteSpace(dataDirectory) && Directory.Exists(dataDirectory))
                    {
                        DataPath = dataDirectory;
                    }
                }
                catch (Exception ex)
                {
                    Static.TraceInformation("Get DataPath from ClientConfiguration for SBS failed: "+ex);
                }
            }
        }

        /// <summary>
        /// Gets or Sets ClientType
        /// </summary>
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        public enum ClientTypeEnum
        {
            /// <summary>
            /// Enum DORRINEX for value: DORRINEX
            /// </summary>
            [EnumMember(Value = "DORRINEX")]
            DORRINEX = 0,

            /// <summary>
            /// Enum Akte for value: Akte
            /// </summary>
            [EnumMember(Value = "Akte")]
            Akte = 1,

            /// <summary>
            /// Enum SBS for value: SBS
            /// </summary>
            [EnumMember(Value = "SBS")]
            SBS = 2
        }

        /// <summary>
        /// Gets or Sets ClientType
        /// </summary>
        [DataMember(Name = "ClientType", EmitDefaultValue = false)]
        public ClientTypeEnum? ClientType { get; set; }

        /// <summary>
        /// DataPath has no DataMember, so it is left out of serialization, ToJson, ToString, Equals
        /// and GetHashCode.
        /// </summary>
        public string DataPath { get; set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="ClientConfig" /> class.
        /// </summary>
        /// <param name="Id1">Id1 (required).</param>
        /// <param name="Id2">Id2 (required).</param>
        /// <param name="QueueId">QueueId (required).</param>
        /// <param name="ClientType">ClientType (required).</param>
        /// <param name="URL">URL (required).</param>
        [JsonConstructorAttribute]
        protected ClientConfig() { }
        /// <summary>
        /// Rejects null for any of the five fields with InvalidDataException. Create uses the
        /// protected constructor and Fill instead, so its instances can hold nulls.
        /// </summary>
        public ClientConfig(Guid? Id1 = default(Guid?), Guid? Id2 = default(Guid?), Guid? QueueId = default(Guid?), ClientTypeEnum? ClientType = default(ClientTypeEnum?), string URL = default(string))
        {
            // to ensure "Id1" is required (not null)
            if (Id1 == null)
            {
                throw new InvalidDataException("Id1 is a required property for ClientConfig and cannot be null");
            }
            else
            {
                this.Id1 = Id1;
            }
            // to ensure "Id2" is required (not null)
            if (Id2 == null)
            {
                throw new InvalidDataException("Id2 is a required property for ClientConfig and cannot be null");
            }
            else
            {
                this.Id2 = Id2;
            }
            // to ensure "QueueId" is required (not null)
            if (QueueId == null)
            {
                throw new InvalidDataException("QueueId is a required property for ClientConfig and cannot be null");
            }
            else
            {
                this.QueueId = QueueId;
            }
            // to ensure "ClientType" is required (not null)
            if (ClientType == null)
            {
                throw new InvalidDataException("ClientType is a required property for ClientConfig and cannot be null");
            }
            else
            {
                this.ClientType = ClientType;
            }
            // to ensure "URL" is required (not null)
            if (URL == null)
            {
                throw new InvalidDataException("URL is a required property for ClientConfig and cannot be null");
            }
            else
            {
                this.URL = URL;
            }
        }

        /// <summary>
        /// Gets or Sets Id1
        /// </summary>
        [DataMember(Name = "Id1", EmitDefaultValue = false)]
        public Guid? Id1 { get; set; }

        /// <summary>
        /// Gets or Sets Id2
        /// </summary>
        [DataMember(Name = "Id2", EmitDefaultValue = false)]
        public Guid? Id2 { get; set; }

        /// <summary>
        /// Gets or Sets QueueId
        /// </summary>
        [DataMember(Name = "QueueId", EmitDefaultValue = false)]
        public Guid? QueueId { get; set; }


        /// <summary>
        /// Gets or Sets URL
        /// </summary>
        [DataMember(Name = "URL", EmitDefaultValue = false)]
        public string URL { get; set; }

        /// <summary>
        /// Returns the string presentation of the object
        /// </summary>
        /// <returns>String presentation of the object</returns>
        public override string ToString()
        {
            // DataPath is not printed.
            var sb = new StringBuilder();
            sb.Append("class ClientConfig {\n");
            sb.Append("  Id1: ").Append(Id1).Append("\n");
            sb.Append("  Id2: ").Append(Id2).Append("\n");
            sb.Append("  QueueId: ").Append(QueueId).Append("\n");
            sb.Append("  ClientType: ").Append(ClientType).Append("\n");
            sb.Append("  URL: ").Append(URL).Append("\n");
            sb.Append("}\n");
            return sb.ToString();
        }

        /// <summary>
        /// Returns the JSON string presentation of the object
        /// </summary>
        /// <returns>JSON string presentation of the object</returns>
        public string ToJson()
        {
            // Only DataMember properties are written. Null fields are omitted.
            return JsonConvert.SerializeObject(this, Newtonsoft.Json.Formatting.Indented);
        }

        /// <summary>
        /// Returns true if objects are equal
        /// </summary>
        /// <param name="obj">Object to be compared</param>
        /// <returns>Boolean</returns>
        public override bool Equals(object obj)
        {
            return this.Equals(obj as ClientConfig);
        }

        /// <summary>
        /// Returns true if ClientConfig instances are equal
        /// </summary>
        /// <param name="other">Instance of ClientConfig to be compared</param>
        /// <returns>Boolean</returns>
        public bool Equals(ClientConfig other)
        {
            if (other == null)
                return false;

            // Compares the five serialized fields by value, and two nulls count as equal. It must
            // stay in step with GetHashCode.
            return
                (
                    this.Id1 == other.Id1 ||
                    this.Id1 != null &&
                    this.Id1.Equals(other.Id1)
                ) &&
                (
                    this.Id2 == other.Id2 ||
                    this.Id2 != null &&
                    this.Id2.Equals(other.Id2)
                ) &&
                (
                    this.QueueId == other.QueueId ||
                    this.QueueId != null &&
                    this.QueueId.Equals(other.QueueId)
                ) &&
                (
                    this.ClientType == other.ClientType ||
                    this.ClientType != null &&
                    this.ClientType.Equals(other.ClientType)
                ) &&
                (
                    this.URL == other.URL ||
                    this.URL != null &&
                    this.URL.Equals(other.URL)
                );
        }

        /// <summary>
        /// Gets the hash code
        /// </summary>
        /// <returns>Hash code</returns>
        public override int GetHashCode()
        {
            // Starts at 41 and, for each non-null field, multiplies by 59 and adds that field's
            // hash. With all fields null the result is 41. Null fields are skipped, so it matches
            // Equals.
            unchecked // Overflow is fine, just wrap
            {
                int hashCode = 41;
                if (this.Id1 != null)
                    hashCode = hashCode * 59 + this.Id1.GetHashCode();
                if (this.Id2 != null)
                    hashCode = hashCode * 59 + this.Id2.GetHashCode();
                if (this.QueueId != null)
                    hashCode = hashCode * 59 + this.QueueId.GetHashCode();
                if (this.ClientType != null)
                    hashCode = hashCode * 59 + this.ClientType.GetHashCode();
                if (this.URL != null)
                    hashCode = hashCode * 59 + this.URL.GetHashCode();
                return hashCode;
            }
        }

        /// <summary>
        /// To validate all properties of the instance
        /// </summary>
        /// <param name="validationContext">Validation context</param>
        /// <returns>Validation Result</returns>
        public IEnumerable<System.ComponentModel.DataAnnotations.ValidationResult> Validate(ValidationContext validationContext)
        {
            // There are no validation rules, so every instance passes.
            yield break;
        }
    }
}
