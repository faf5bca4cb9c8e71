namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// A command handed out by the monitoring service: its name picks what runs, the parameters
    /// are passed on as strings.
    /// </summary>
    [DataContract]
    public class Command
    {
        [DataMember(Name = "CommandId", EmitDefaultValue = false)]
        public Guid CommandId { get; set; }

        [DataMember(Name = "Name", EmitDefaultValue = false)]
        public string Name { get; set; }

        [DataMember(Name = "Parameters", EmitDefaultValue = false)]
        public List<string> Parameters { get; set; }
    }
}
