/*
 * Metadata for ProcessLoginDokument describing a login document for an organization and network
 * member, with credentials, an external key and a version.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "LoginDokumentMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class LoginDokumentMetadaten
	{
		[DataMember(Order = 1)]
		public Guid NetworkMemberId { get; set; }

		[DataMember(Order = 1)]
		public Guid OrganizationId { get; set; }

		[DataMember(Order = 1)]
		public string Typ { get; set; }

		[DataMember(Order = 1)]
		public string ExternalKey { get; set; }

		[DataMember(Order = 1)]
		public string Name { get; set; }

		[DataMember(Order = 1)]
		public string AocAccessNumber { get; set; }

		/// <summary>
		/// Password and ClientSecret are ordinary string members and are serialized into the
		/// message like the rest.
		/// </summary>
		[DataMember(Order = 1)]
		public string Password { get; set; }

		[DataMember(Order = 1)]
		public string ClientSecret { get; set; }

		/// <summary>
		/// Version is a string, so this contract does no numeric comparison or format check on it.
		/// </summary>
		[DataMember(Order = 1)]
		public string Version { get; set; }

		/// <summary>
		/// Es wird festgelegt, ob das Dokument ein Multiuser-Dokument ist (1:n) oder normales 1:1-Dokument
		/// </summary>
		[DataMember(Order = 1)]
		public bool MultiUserDocument { get; set; }
	}
}
