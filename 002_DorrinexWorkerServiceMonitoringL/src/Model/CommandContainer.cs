namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    using System;
    using System.Collections.Generic;
    using System.Runtime.Serialization;

    /// <summary>
    /// Used both as the command-fetch reply and to carry the instance id. An empty Guid and a null
    /// list are omitted when serialized.
    /// </summary>
    [DataContract]
    internal class CommandContainer
    {
        /// <summary>
        /// The Guid of of the dorrinex instance
        /// </summary>
        /// <value>The Guid of of the dorrinex instance</value>
        [DataMember(Name = "InstanceId", EmitDefaultValue = false)]
        public Guid InstanceId { get; set; }

        /// <summary>
        /// Commands
        /// </summary>
        /// <value>Commands</value>
        [DataMember(Name = "Commands", EmitDefaultValue = false)]
        public List<Command> Commands { get; set; }
    }
}
