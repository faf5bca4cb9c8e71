/*
 * Holds status, error and timestamp text for a Lohn Datego message passed to
 * ProcessDategoMessageLohn; every member except one Guid is a plain string.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
    [DataContract(Name = "DategoMessageLohnMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
    public class DategoMessageLohnMetadaten
    {
        [DataMember(Order = 1)]
        public Guid OriginalMeldungsId { get; set; }

        [DataMember(Order = 1)]
        public string Status { get; set; }

        [DataMember(Order = 1)]
        public string Fehlercode { get; set; }

        [DataMember(Order = 1)]
        public string Fehlertext { get; set; }

        /// <summary>
        /// Kept as a string, so no date parsing or format check happens when it is deserialized.
        /// </summary>
        [DataMember(Order = 1)]
        public string Zeitstempel { get; set; }

        [DataMember(Order = 1)]
        public string MimeType { get; set; }
    }
}
