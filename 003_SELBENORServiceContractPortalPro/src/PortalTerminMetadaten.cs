/*
 * Describes an appointment insert, update or delete that is passed to ProcessPortalTermin.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
	/// <summary>
	/// This enum is not a data contract itself, so the serializer writes its members by name;
	/// renaming one changes what goes on the wire, while the implicit values 0, 1 and 2 matter only
	/// in code.
	/// </summary>
	public enum PortalTerminOperation
	{
		Insert,
		Update,
		Delete
	}
	[DataContract(Name = "PortalTerminMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
	public class PortalTerminMetadaten
	{
		[DataMember(Order = 1)]
		public string Id { get; set; }

		[DataMember(Order = 1)]
		public Guid NetworkMemberId { get; set; }

		[DataMember(Order = 1)]
		public PortalTerminOperation Operation { get; set; }

		[DataMember(Order = 1)]
		public string Betreff { get; set; }

		[DataMember(Order = 1)]
		public string Ort { get; set; }

		[DataMember(Order = 1)]
		public string Beschreibung { get; set; }

		[DataMember(Order = 1)]
		public DateTime BeginntAm { get; set; }
	}
}
