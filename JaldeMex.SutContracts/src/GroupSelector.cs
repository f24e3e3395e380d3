/*
 * Identifies a group of stored values by product code, product version and group name, and travels
 * as a WCF data contract to the service operations. Set and get calls are checked differently: set
 * calls also need a non-null version, while get calls accept a null version.
 */
namespace JaldeMex.SutContracts {
    using System;
    using System.Runtime.Serialization;

    [DataContract]
    public class GroupSelector {
        public GroupSelector(Guid productCode, string productVersion, string groupName) {
            this.ProductCode = productCode;
            this.ProductVersion = productVersion;
            this.GroupName = groupName;
        }

        [DataMember]
        public Guid ProductCode { get; set; }

        [DataMember]
        public string ProductVersion { get; set; }

        [DataMember]
        public string GroupName { get; set; }

        /// <summary>
        /// Checked before set operations, where the version must be present along with the group
        /// name.
        /// </summary>
        public bool IsValidForSetMethods() {
            return this.ProductCode != null && this.ProductVersion != null && this.GroupName != null;
        }

        /// <summary>
        /// Unlike the set check, ProductVersion is not tested here, so a null version still passes.
        /// </summary>
        public bool IsValidForGetMethods() {
            return this.ProductCode != null && this.GroupName != null;
        }
    }
}
