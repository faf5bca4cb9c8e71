/*
 * Carries an error reported by an online member to ProcessLocalError, with the user and technical
 * texts and the identity of the message that failed.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name = "LocalErrorMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class LocalErrorMetadaten
	{
		[DataMember(Order = 1)]
		public Guid OrganizationId { get; set; }

		[DataMember(Order = 1)]
		public Guid MessageId { get; set; }

		[DataMember(Order = 1)]
		public string Description { get; set; }

		[DataMember(Order = 1)]
		public string UserErrorText { get; set; }

		[DataMember(Order = 1)]
		public string TechnicalErrorText { get; set; }

		/// <summary>
		/// The Original* members describe the failed message; its creation date stays a string, so
		/// no date format is enforced here.
		/// </summary>
		[DataMember(Order = 1)]
		public Guid OriginalMessageId { get; set; }

		[DataMember(Order = 1)]
		public string OriginalMessageType { get; set; }

		[DataMember(Order = 1)]
		public string OriginalDescription { get; set; }

		[DataMember(Order = 1)]
		public string OriginalCreationDate { get; set; }
	}
}
