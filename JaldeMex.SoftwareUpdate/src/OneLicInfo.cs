/*
 * Holds the fields of one license record as plain settable properties, with no logic, so nothing
 * here checks or links the values to each other.
 */
namespace JaldeMex.SoftwareUpdate
{
    internal class OneLicInfo
    {
        public string ProductName { get; set; }
        public string Version { get; set; }
        public string PartNumber { get; set; }
        public string ActivationId { get; set; }
        public string FulfillmentId { get; set; }
        public string EntitlementId { get; set; }
        public string OwnerEmail { get; set; }
        public string UserEmail { get; set; }
        /// <summary>
        /// Left unset, this stays 0 and the three flags below stay false, while the string
        /// properties above stay null.
        /// </summary>
        public int TrustedBits { get; set; }
        public bool IsDisabledStatus { get; set; }
        public bool IsShortCodeFulfillment { get; set; }
        public bool IsTrialFulfillment { get; set; }
    }
}
