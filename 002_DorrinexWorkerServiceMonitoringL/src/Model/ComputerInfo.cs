/*
 * Describes the machine the code runs on for a status report. Create reads the machine name, the
 * OS version as text and the processor count from Environment. The DataContract attributes give
 * each value its serialized name.
 */
namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;
    using System.Runtime.Serialization;

    /// <summary>
    /// The machine the plug-in runs on, as sent with the status report.
    /// </summary>
    [DataContract]
    public class ComputerInfo
    {
        public static ComputerInfo Create()
        {
            return new ComputerInfo
            {
                MachineName = Environment.MachineName,
                OSVersion = Environment.OSVersion.ToString(),
                ProcessorCount = Environment.ProcessorCount,
            };
        }

        /// <summary>
        /// EmitDefaultValue false omits a null string when serializing. It also omits a
        /// ProcessorCount of 0.
        /// </summary>
        [DataMember(Name = "MachineName", EmitDefaultValue = false)]
        public string MachineName { get; set; }

        [DataMember(Name = "OSVersion", EmitDefaultValue = false)]
        public string OSVersion { get; set; }

        [DataMember(Name = "ProcessorCount", EmitDefaultValue = false)]
        public int ProcessorCount { get; set; }

        public override string ToString()
        {
            return $"MachineName={MachineName}, OSVersion={OSVersion}, ProcessorCount={ProcessorCount}";
        }
    }
}
