/*
 * Describes one device as a data contract: identity, agent, network and compliance fields, with
 * user details, memory figures and compliance items nested as child objects; McSearchResultItem
 * wraps one per result.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models
{
    [DataContract]
    [ExcludeFromCodeCoverage]
    public class McDeviceModel
    {
        [DataMember]
        public string Kind { get; set; }

        [DataMember]
        public string Family { get; set; }

        [DataMember]
        public string DeviceId { get; set; }

        [DataMember]
        public string DeviceName { get; set; }

        [DataMember]
        public string HostName { get; set; }

        /// <summary>
        /// Nullable, unlike IsAgentless and IsAgentCompatible, so a missing online flag stays null
        /// instead of defaulting to false.
        /// </summary>
        [DataMember]
        public bool? IsAgentOnline { get; set; }

        [DataMember]
        public string OSVersion { get; set; }

        [DataMember]
        public IEnumerable<string> SupportedApis { get; set; }

        [DataMember]
        public string MacAddress { get; set; }

        [DataMember]
        public string Manufacturer { get; set; }

        [DataMember]
        public string Model { get; set; }

        [DataMember]
        public string PhoneNumber { get; set; }

        [DataMember]
        public string HardwareSerialNumber { get; set; }

        /// <summary>
        /// Nullable so a device that reports no battery value can be told apart from one reporting
        /// zero.
        /// </summary>
        [DataMember]
        public int? BatteryStatus { get; set; }

        [DataMember]
        public string ManufacturerSerialNumber { get; set; }

        [DataMember]
        public string IMEI_MEID_ESN { get; set; }

        [DataMember]
        public McDeviceUserInfo DeviceUserInfo { get; set; }

        [DataMember]
        public string Platform { get; set; }

        /// <summary>
        /// This and the later Last* and EnrollmentTime members keep times as raw strings; nothing
        /// in the model parses them, so callers must parse and handle empty or unparsable text.
        /// </summary>
        [DataMember]
        public string LastCheckInTime { get; set; }

        [DataMember]
        public string EnrollmentTime { get; set; }

        [DataMember]
        public string Mode { get; set; }

        [DataMember]
        public string Path { get; set; }

        [DataMember]
        public string ServerName { get; set; }

        [DataMember]
        public string AgentVersion { get; set; }

        /// <summary>
        /// Plain bool: an omitted value deserializes as false, indistinguishable from an explicit
        /// false; ComplianceStatus and IsAgentCompatible behave the same.
        /// </summary>
        [DataMember]
        public bool IsAgentless { get; set; }

        [DataMember]
        public string LastStatusUpdate { get; set; }

        [DataMember]
        public string LastUpdateDate { get; set; }

        [DataMember]
        public string LastAgentConnectTime { get; set; }

        [DataMember]
        public string LastAgentDisconnectTime { get; set; }

        [DataMember]
        public string NetworkConnectionType { get; set; }

        [DataMember]
        public string NetworkRssi { get; set; }

        [DataMember]
        public string NetworkBssid { get; set; }

        [DataMember]
        public string NetworkSsid { get; set; }

        [DataMember]
        public bool ComplianceStatus { get; set; }

        [DataMember]
        public string CompliancePolicyStatus { get; set; }

        /// <summary>
        /// Null rather than empty when absent, as with SupportedApis; enumerate only after a null
        /// check.
        /// </summary>
        [DataMember]
        public IEnumerable<McComplianceItem> ComplianceItems { get; set; }

        [DataMember]
        public bool IsAgentCompatible { get; set; }

        [DataMember]
        public string WifiMac { get; set; }

        [DataMember]
        public McDeviceMemory Memory { get; set; }

        [DataMember]
        public string CellularCarrier { get; set; }
    }
}
