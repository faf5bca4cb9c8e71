/*
 * General portal data metadata, shared by ProcessPortalDaten and ProcessKassenbuchReport, naming
 * the sender network member, organization, message type, operation and subject.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "PortaldatenMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class PortaldatenMetadaten
	{
		[DataMember(Order = 1)]
		public Guid Id { get; set; }

		[DataMember(Order = 1)]
		public Guid NetworkMemberId { get; set; }

		[DataMember(Order = 1)]
		public string NetworkMemberType { get; set; }

		[DataMember(Order = 1)]
		public string NetworkMemberName { get; set; }

		[DataMember(Order = 1)]
		public Guid OrganizationId { get; set; }

		[DataMember(Order = 1)]
		public string MessageType { get; set; }

		[DataMember(Order = 1)]
		public string ExternalKey { get; set; }

		/// <summary>
		/// WellKnownPortalOperation holds create, delete and update strings, but this member
		/// accepts any text.
		/// </summary>
		[DataMember(Order = 1)]
		public string Operation { get; set; }

		[DataMember(Order = 1)]
		public string Sachbereich { get; set; }

		[DataMember(Order = 1)]
		public string Betreff { get; set; }

		[DataMember(Order = 1)]
		public string Notiz { get; set; }

		[DataMember(Order = 1)]
		public DateTime Erstellung { get; set; }

		/// <summary>
		/// Termin and Periode are nullable, so a message without them yields null rather than
		/// DateTime.MinValue, unlike Erstellung.
		/// </summary>
		[DataMember(Order = 1)]
		public DateTime? Termin { get; set; }

		[DataMember(Order = 1)]
		public DateTime? Periode { get; set; }

		[DataMember(Order = 1)]
		public string UserDataXml { get; set; }
	}
}
