/*
 * Carries organization, network member and creation-date values as a WCF data contract under the
 * given namespace and name.
 */
using System;
using System.Runtime.Serialization;

namespace SELBENOR.ServiceContract.PortalProcessing
{
    [DataContract(Namespace = "http://services.applicationserver.example/PortalMessageProcessing", Name = "DruckdienstleisterFakturaInfo")]
    public class DruckdienstleisterFakturaInfo
    {
        /// <summary>
        /// DataContractSerializer skips constructors when deserializing, so these defaults apply
        /// only to objects created in code.
        /// </summary>
        public DruckdienstleisterFakturaInfo()
        {
            this.OrganizationId = Guid.Empty;
            this.NetworkMemberId = Guid.Empty;
        }
        #region Datacontract properties
        /// <summary>
        /// All three members share Order 1, so they are serialized alphabetically by name.
        /// </summary>
        [DataMember(Order = 1)]
        public Guid OrganizationId { get; set; }
        [DataMember(Order = 1)]
        public Guid NetworkMemberId { get; set; }
        [DataMember(Order = 1)]
        public DateTime CreationDate { get; set; }
        #endregion
    }
}
