/*
 * Linux device data contract: a DeviceBase subtype whose constructor sets Kind to Linux. It adds
 * agent, memory, battery, network, processor and distribution fields. Its member set is smaller
 * than the mobile contracts', with no Exchange, passcode or user fields, and all members are plain
 * DataMember auto-properties.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceLinux : DeviceBase
    {
        public DeviceLinux()
        {
            // This value is set only by the constructor. A DataContractSerializer read skips
            // constructors and takes Kind from the payload.
            Kind = MobiControl.Enums.DeviceKind.Linux;
        }

        [DataMember]
        public bool AgentUpgradeEnabled
        {
            get;
            set;
        }

        [DataMember]
        public string AgentVersion
        {
            get;
            set;
        }

        [DataMember]
        public Memory Memory
        {
            get;
            set;
        }

        [DataMember]
        public short? BatteryStatus
        {
            get;
            set;
        }

        /// <summary>
        /// This is null when the payload omits it, so iterating it needs a null check.
        /// </summary>
        [DataMember]
        public IEnumerable<CustomDataEntry> CustomData
        {
            get;
            set;
        }

        [DataMember]
        public string HardwareSerialNumber
        {
            get;
            set;
        }

        [DataMember]
        public string Ipv6
        {
            get;
            set;
        }

        [DataMember]
        public bool IsAgentCompatible
        {
            get;
            set;
        }

        [DataMember]
        public DateTime? LastCheckInTime
        {
            get;
            set;
        }

        [DataMember]
        public DateTime? LastAgentConnectTime
        {
            get;
            set;
        }

        [DataMember]
        public DateTime? LastAgentDisconnectTime
        {
            get;
            set;
        }

        [DataMember]
        public DeviceConnectionType NetworkConnectionType
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable signal reading; it stays null when none is supplied.
        /// </summary>
        [DataMember]
        public int? NetworkRSSI
        {
            get;
            set;
        }

        [DataMember]
        public string NetworkSSID
        {
            get;
            set;
        }

        [DataMember]
        public string Processor
        {
            get;
            set;
        }

        /// <summary>
        /// Written as a single-line auto-property. Like the rest, it maps to an element named after
        /// the property.
        /// </summary>
        [DataMember]
        public string DistributionType
        {
            get; set;
        }
    }
}
