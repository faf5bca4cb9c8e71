/*
 * Metadata of a portal message handed to ProcessPortalnachricht: the sender network member and
 * organization, subject, text and message Id.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "PortalnachrichtMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class PortalnachrichtMetadaten
	{
		/// <summary>
		/// Only sender identifiers appear here; no recipient member is part of this contract.
		/// </summary>
		[DataMember(Order = 1)]
		public Guid SenderNetworkMemberId { get; set; }

		[DataMember(Order = 1)]
		public Guid SenderOrganizationId { get; set; }

		[DataMember(Order = 1)]
		public string Betreff { get; set; }

		[DataMember(Order = 1)]
		public string Text { get; set; }

		[DataMember(Order = 1)]
		public Guid Id { get; set; }
	}
}
