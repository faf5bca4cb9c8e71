using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
    [DataContract(Name = "CPMSyncMetadaten", Namespace = "http://selbenor.applicationserver.de/PortalMessageProcessing")]
    public class CPMSyncMetadaten
    {
        /// <summary>
        /// The values are not powers of two. ERROR_RESPONSE = 3 equals INTERNAL | VERSIONCHANGE,
        /// and ANTI_MONEY_DATA_REQUEST = 6 equals VERSIONCHANGE | LICENSE_CHANGE_EVENT. Bitwise
        /// tests against these values cannot tell them apart, so compare for equality.
        /// </summary>
        [Flags]
        public enum OptionFlags : int
        {
            /// <summary>
            /// Standard
            /// </summary>
            STANDARD = 0,

            /// <summary>
            /// Internal bedeutet nur CPMSync für die Kanzlei selbst (Die vom Kanzleimitglied im Portal verwaltete Liste des Organisationsnetzwerkes)
            /// Der Standard 0 (Flag fehlt) bedeutet die direkte (verantwortliche) Kanzlei plus Ihr (interne) Server-CPMSync.
            /// </summary>
            INTERNAL = 1,

            /// <summary>
            /// nicht verwendet
            /// </summary>
            VERSIONCHANGE = 2,

            /// <summary>
            /// nicht verwendet
            /// </summary>
            ERROR_RESPONSE = 3,

            /// <summary>
            /// nicht verwendet
            /// </summary>
            LICENSE_CHANGE_EVENT = 4,

            /// <summary>
            /// nicht verwendet
            /// </summary>
            LICENSE_STATE_EVENT = 5,

            /// <summary>
            /// Anforderung der Anti-Geldwaeschedaten (mantel2)
            /// </summary>
            ANTI_MONEY_DATA_REQUEST = 6,
        }

        [DataMember(Order = 1)]
        public Guid Id { get; set; }

        [DataMember(Order = 1)]
        public Guid NetworkMemberId { get; set; }

        [DataMember(Order = 1)]
        public Guid OrganizationId { get; set; }

        [DataMember(Order = 1)]
        public DateTime CreationDate { get; set; }

        /// <summary>
        /// A missing member leaves the value 0, which is STANDARD.
        /// </summary>
        [DataMember(Order = 1)]
        public OptionFlags Options { get; set; }

        /// <summary>
        /// This is meant for log output and shows only Id and CreationDate, not the member,
        /// organization or options. The "d" format prints the Guid with hyphens and no braces.
        /// </summary>
        public override string ToString()
        {
            return "CPMsyncMetaDaten Id = " + Id.ToString("d") + " Datum = " + CreationDate.ToString();
        }
    }
}
