/*
 * Metadata for ProcessPayrollMessage: the client organization and a free-text sub message type.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name="PayrollMetadaten", Namespace="http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class PayrollMetadaten
	{
		public PayrollMetadaten()
		{
			ClientOrganizationId = Guid.Empty;
		}

		[DataMember(Order = 1)]
		public Guid ClientOrganizationId { get; set; }

		/// <summary>
		/// Any string is accepted; nothing here limits the value.
		/// </summary>
		[DataMember(Order = 1)]
		public string SubMessageType { get; set; }
	}
}
