/*
 * Describes a Datego message handed to ProcessDategoMessage, with its status, error details, tax
 * number and notice date.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "DategoMessageMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class DategoMessageMetadaten
	{
	    /// <summary>
	    /// Every member shares Order = 1, so DataContractSerializer writes them alphabetically by
	    /// name; renaming a property moves it in the XML as well as renaming it.
	    /// </summary>
	    [DataMember(Order = 1)]
	    public Guid Id { get; set; }

	    [DataMember(Order = 1)]
        public string Status { get; set; }

        [DataMember(Order = 1)]
        public string Transferticket { get; set; }

        [DataMember(Order = 1)]
        public string Fehlercode { get; set; }

        [DataMember(Order = 1)]
        public string Fehlertext { get; set; }

        [DataMember(Order = 1)]
        public string Zeitstempel { get; set; }

        [DataMember(Order = 1)]
        public string MimeType { get; set; }

        [DataMember(Order = 1)]
        public string Steuernummer { get; set; }

        [DataMember(Order = 1)]
        public DateTime Bescheiddatum { get; set; }
    }
}
