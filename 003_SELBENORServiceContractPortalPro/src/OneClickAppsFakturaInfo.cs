/*
 * Describes invoicing data passed to ProcessOneClickAppsFakturaDaten and ProcessBuyerInvoicing;
 * MessageSubtype holds one of the three _TYPE constants declared at the end.
 */
using System;
using System.Runtime.Serialization;


namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "OneClickAppsFakturaInfo", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class OneClickAppsFakturaInfo
	{
		public OneClickAppsFakturaInfo()
		{
	        OrganizationId = Guid.Empty;
	        NetworkMemberId = Guid.Empty;
	        IsADSMessage = false;
	        // New instances start as the AOC subtype; deserialized instances get whatever the
	        // message says, or 0 if it is absent, because the constructor does not run then.
	        MessageSubtype = _AOC_FAKTURAINFO_TYPE;
		}
		[DataMember(Order = 1)]
		public Guid OrganizationId  { get; set; }

        [DataMember(Order = 1)]
        public Guid NetworkMemberId { get; set; }

        [DataMember(Order = 1)]
        public DateTime CreationDate { get; set; }

        [DataMember(Order = 1)]
        public bool IsADSMessage { get; set; }

        [DataMember(Order = 1)]
		public int MessageSubtype { get; set; }

		public const int _AOC_FAKTURAINFO_TYPE = 0;
		public const int _ADS_FAKTURAINFO_TYPE = 1;
		public const int _INVOICE_DETAIL_TYPE = 2;
	}
}
