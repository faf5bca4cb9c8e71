/*
 * Carries the metadata of a receipt batch (Belegstapel) as a WCF data contract, which
 * IPortalMessageProcessing.ProcessBelegstapel receives alongside the message data.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	/// <summary>
	/// The contract name and namespace form the wire identity, so peers built against these strings
	/// stop matching if either one changes.
	/// </summary>
	[DataContract(Name = "BelegstapelMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class BelegstapelMetadaten
	{
		[DataMember(Order = 1)]
		public Guid NetworkMemberId { get; set; }

		[DataMember(Order = 1)]
		public Guid StapelId { get; set; }

		[DataMember(Order = 1)]
		public DateTime Erstellung { get; set; }

		[DataMember(Order = 1)]
		public DateTime Belegstapeldatum { get; set; }

		[DataMember(Order = 1)]
		public string SachbereichId { get; set; }

		[DataMember(Order = 1)]
		public string Bezeichnung { get; set; }

		[DataMember(Order = 1)]
		public Guid OrganizationId { get; set; }

		[DataMember(Order = 1)]
		public string ReceiptType { get; set; }
	}
}
