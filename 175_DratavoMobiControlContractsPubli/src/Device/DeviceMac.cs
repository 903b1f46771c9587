/*
 * macOS device data contract: a DeviceBase subtype whose constructor sets Kind to Mac. It adds
 * agent, Bluetooth, build, terms, user, iTunes account, hotspot and connection fields. Several
 * member names and nested types (Memory, DeviceTerms, DeviceUser) match DeviceIos, but this class
 * declares them itself, so a change to one class doesn't carry over to the other.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceMac : DeviceBase
    {
        public DeviceMac()
        {
            // Mac, not Apple, so Kind alone separates these instances from DeviceIos ones.
            Kind = MobiControl.Enums.DeviceKind.Mac;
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

        [DataMember]
        public string BluetoothMACAddress
        {
            get;
            set;
        }

        [DataMember]
        public string BuildVersion
        {
            get;
            set;
        }

        [DataMember]
        public DeviceTerms DeviceTerms
        {
            get;
            set;
        }

        [DataMember]
        public DeviceUser DeviceUserInfo
        {
            get;
            set;
        }

        /// <summary>
        /// Plain int, so an omitted value reads as 0.
        /// </summary>
        [DataMember]
        public int HardwareEncryptionCaps
        {
            get;
            set;
        }

        [DataMember]
        public string IMEI_MEID_ESN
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
        public bool IsAgentless
        {
            get;
            set;
        }

        /// <summary>
        /// Plain bool, so unlike the bool? flags below, a missing value is false rather than null.
        /// </summary>
        [DataMember]
        public bool IsEnrolled
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable, so an unreported state stays null instead of false.
        /// </summary>
        [DataMember]
        public bool? IsITunesStoreAccountActive
        {
            get;
            set;
        }

        [DataMember]
        public bool? IsPersonalHotspotEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// This holds the string as given; nothing here computes a hash.
        /// </summary>
        [DataMember]
        public string ItunesIdHash
        {
            get;
            set;
        }

        /// <summary>
        /// This stays null when no time is supplied, and the agent connect and disconnect times
        /// below behave the same way.
        /// </summary>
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
        public string ManufacturerSerialNumber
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

        [DataMember]
        public bool PasscodeEnabled
        {
            get;
            set;
        }

        [DataMember]
        public string PersonalizedName
        {
            get;
            set;
        }

        /// <summary>
        /// This is the last member in source order. With no Order set, it is emitted alphabetically
        /// among this class's members.
        /// </summary>
        [DataMember]
        public string ProductName
        {
            get;
            set;
        }
    }
}
