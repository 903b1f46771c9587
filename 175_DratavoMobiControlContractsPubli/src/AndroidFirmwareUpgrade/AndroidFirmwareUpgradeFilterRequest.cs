using System.ComponentModel.DataAnnotations;

namespace Dratavo.MobiControl.Contracts.PublicApi.AndroidFirmwareUpgrade
{
    /// <summary>
    /// Optional set of rules that can be applied when querying for current firmware version of devices
    /// Each rule can be applied with various options that are specified in each field comments
    /// </summary>
    public class AndroidFirmwareUpgradeFilterRequest
    {
        /// <summary>
        /// If this field is not provided, then devices will not be filtered by model. Otherwise, query is constructed:
        /// [each provided model names are concatenated with OR boolean operator and expression in round brackets that are concatenated 
        /// with other fields applied as a filter with AND boolean operator]. Example: (model="One" OR model="Two") AND (other fields)
        /// </summary>
        public string ModelName { get; set; }

        /// <summary>
        /// If this field is not provided, then devices will not be filtered by carrier code. Otherwise, query is constructed:
        /// [each provided carrier codes are concatenated with OR boolean operator and expression in round brackets that are concatenated 
        /// with other fields applied as a filter with AND boolean operator]. Example: (carrierCode="code1" OR carrierCode="code2") AND (other fields)
        /// </summary>
        public string CarrierCode { get; set; }

        /// <summary>
        /// If this field is provided, device will be filtered by current license that is installed on the device
        /// (in this case licenseName is matched with timebasedLicenseName device attribute)
        /// </summary>
        public string LicenseName { get; set; }

        /// <summary>
        /// If this field is provided, devices will be filtered by group, however only provided group and it's child groups will be included from the filtering.
        /// </summary>
        public string GroupId { get; set; }

        /// <summary>
        /// If this field is not provided, then devices will not be filtered by current firmware version. Otherwise, query is constructed:
        /// [each provided firmware versions are concatenated with OR boolean operator and expression in round brackets that are concatenated 
        /// with other fields applied as a filter with AND boolean operator]. Example: (currentOSVersion="Android version 4.1" OR currentOSVersion="Android version 4.2") AND (other fields)
        /// </summary>
        public string CurrentFirmwareVersion { get; set; }
    }
}
