using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	[DataContract(Name="PortalBenutzerSynchronisationMetadaten", Namespace="http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class PortalBenutzerSynchronisationMetadaten
	{
		/// <summary>
		/// SyncMode is declared as int rather than this enum, so combine these flags with casts.
		/// For example, SNAPSHOT | HIDDENPORTAL gives 3.
		/// </summary>
		[Flags]
		public enum SyncModeFlags : int
		{
			SNAPSHOT = 1,
			HIDDENPORTAL = 2
		}

		/// <summary>
		/// The defaults are a plain sync (mode 0, no flags), an enabled user, and a full update
		/// rather than a secret-only one. This applies only to objects constructed in code.
		/// </summary>
		public PortalBenutzerSynchronisationMetadaten() {
			OrganizationId = Guid.Empty;
			NetworkMemberId = Guid.Empty;
			IsDisabled = false;
			SyncMode = 0;
			ClientSecretOnly = false;
		}
		[DataMember(Order=1)]
		public Guid OrganizationId { get; set; }

		[DataMember(Order = 1)]
		public Guid NetworkMemberId { get; set; }

		/// <summary>
		/// Operation is a free string, presumably one of the WellKnownPortalOperation values.
		/// </summary>
		[DataMember(Order = 1)]
		public string Operation { get; set; }

		[DataMember(Order = 1)]
		public bool IsDisabled { get; set; }

		[DataMember(Order = 1)]
		public string Email { get; set; }

		/// <summary>
		/// Circles is a single string. Any list structure inside it is not defined by the contract.
		/// </summary>
		[DataMember(Order = 1)]
		public string Circles { get; set; }

		[DataMember(Order = 1)]
		public string UserType { get; set; }

		[DataMember(Order = 1)]
		public string Name1 { get; set; }

		[DataMember(Order = 1)]
		public string Name2 { get; set; }

		[DataMember(Order = 1)]
		public string Zip { get; set; }

		[DataMember(Order = 1)]
		public string City { get; set; }

		[DataMember(Order = 1)]
		public string Street { get; set; }

		[DataMember(Order = 1)]
		public string Loginname { get; set; }

		/// <summary>
		/// 0 means no flag is set. Values come from SyncModeFlags, and this field is not
		/// type-checked against that enum.
		/// </summary>
		[DataMember(Order = 1)]
		public int SyncMode { get; set; }

		[DataMember(Order = 1)]
		public string AocAccessNumber { get; set; }

		/// <summary>
		/// Clientsecret ist nur einmalig beim Anlegen des Users nutzbar, beim Aendern eines Users wird ein Fehler
		/// geworfen (SYNC010)
		/// </summary>
		[DataMember(Order = 1)]
		public string ClientSecret { get; set; }

		/// <summary>
		/// Nur das ClientSecret wird im OrganizationUser geupdatet, alle anderen Werte werden ignoriert und es
		/// wird kein EventLog geschrieben. versenden der Event-Mails wird aber ausgelöst.</summary>
		[DataMember(Order = 1)]
		public bool ClientSecretOnly { get; set; }
	}
}
