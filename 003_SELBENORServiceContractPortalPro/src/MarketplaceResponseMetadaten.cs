/*
 * Metadata for ProcessMarketplaceResponseMessage: the application and packages a marketplace
 * response covers for a client organization, with its activation flag and the response XML.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name="MarketplaceResponseMetadaten", Namespace="http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class MarketplaceResponseMetadaten
	{
		public MarketplaceResponseMetadaten()
		{
			ClientOrganizationId = Guid.Empty;
		}

		[DataMember(Order = 1)]
		public string Application { get; set; }

		[DataMember(Order = 1)]
		public Guid ClientOrganizationId { get; set; }

		/// <summary>
		/// Stays null when a message carries no packages, since nothing initializes the array.
		/// </summary>
		[DataMember(Order = 1)]
		public string[] Packages { get; set; }

		[DataMember(Order = 1)]
		public bool IsActivated { get; set; }

		[DataMember(Order = 1)]
		public string OriginMarketPlaceResponseXml { get; set; }
	}
}
