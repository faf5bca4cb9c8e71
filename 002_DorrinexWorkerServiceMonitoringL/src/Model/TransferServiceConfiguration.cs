/*
 * Holds a typed binary payload tagged with an instance id and turns it into HTTP request content.
 */
using System;
using System.Net.Http.Formatting;
using System.Net.Http;
using System.Runtime.Serialization.Formatters;
using System.Runtime.Serialization;

namespace Dorrinex.WorkerService.Monitoring.LMGMonitoring.Model
{
    internal class TransferServiceConfiguration
    {
        [DataMember(Name = "InstanceId", EmitDefaultValue = false)]
        public Guid? InstanceId { get; set; }

        [DataMember(Name = "Type", EmitDefaultValue = false)]
        public string Type { get; set; }

        [DataMember(Name = "Content", EmitDefaultValue = false)]
        public byte[] Content { get; set; }

        public string MimeType { get; set; }

        /// <summary>
        /// Wraps the Content bytes as they are; a null Content makes the ByteArrayContent
        /// constructor throw ArgumentNullException.
        /// </summary>
        public HttpContent Create()
        {
            return new ByteArrayContent(this.Content);
        }
    }
}
