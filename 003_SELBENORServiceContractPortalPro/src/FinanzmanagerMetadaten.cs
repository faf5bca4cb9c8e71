/*
 * Metadata for ProcessFinanzmanagerMessage: a client organization, a user data XML string and an
 * int result.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name="FinanzmanagerMetadaten", Namespace="http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class FinanzmanagerMetadaten
	{
		/// <summary>
		/// Runs only when code builds the object; DataContractSerializer skips constructors when it
		/// deserializes.
		/// </summary>
		public FinanzmanagerMetadaten()
		{
			ClientOrganizationId = Guid.Empty;
		}

		[DataMember(Order = 1)]
		public Guid ClientOrganizationId { get; set; }

		[DataMember(Order = 1)]
		public string UserDataXml { get; set; }

        [DataMember(Order = 1)]
        public int Result { get; set; }

	}

}
