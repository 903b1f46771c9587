/*
 * Data contract for an Android Plus device. It derives from DeviceBase, fixes Kind to AndroidPlus
 * in its constructor, and adds agent, cellular, network, security, Exchange and firmware fields.
 * Every property is an auto-property marked DataMember, so the class holds no logic and the
 * serializer reads and writes each member by name. Nested contracts such as Memory, DeviceTerms,
 * DeviceUser and DeviceFirmwareUpgrade travel as child objects, and the lists are exposed as
 * IEnumerable.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// The namespace is part of the wire contract, so changing it stops existing payloads from
    /// matching this type.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceAndroidPlus : DeviceBase
    {
        public DeviceAndroidPlus()
        {
            // This gives a newly built instance its Kind. DataContractSerializer skips
            // constructors when it deserializes, so a deserialized instance takes Kind from the
            // payload instead.
            Kind = MobiControl.Enums.DeviceKind.AndroidPlus;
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

        /// <summary>
        /// Nullable, so an absent level stays null rather than reading as 0.
        /// </summary>
        [DataMember]
        public int? AndroidApiLevel
        {
            get;
            set;
        }

        [DataMember]
        public bool AndroidDeviceAdmin
        {
            get;
            set;
        }

        [DataMember]
        public string AndroidRcLibraryVersion
        {
            get;
            set;
        }

        [DataMember]
        public Antivirus Antivirus
        {
            get;
            set;
        }

        [DataMember]
        public int? AsuLevel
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

        /// <summary>
        /// short? keeps a missing reading distinct from 0.
        /// </summary>
        [DataMember]
        public short? BatteryStatus
        {
            get;
            set;
        }

        [DataMember]
        public bool CanResetPassword
        {
            get;
            set;
        }

        [DataMember]
        public string CellularCarrier
        {
            get;
            set;
        }

        [DataMember]
        public int? CellularSignalStrength
        {
            get;
            set;
        }

        /// <summary>
        /// This is null after deserialization when the payload omits it, so iterating it needs a
        /// null check.
        /// </summary>
        [DataMember]
        public IEnumerable<CustomDataEntry> CustomData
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

        [DataMember]
        public bool ExchangeBlocked
        {
            get;
            set;
        }

        [DataMember]
        public ExchangeDeviceStatus ExchangeStatus
        {
            get;
            set;
        }

        /// <summary>
        /// Plain int, so an unset value serializes as 0 and can't be told apart from a reported 0.
        /// </summary>
        [DataMember]
        public int HardwareEncryptionCaps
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
        public string HardwareVersion
        {
            get;
            set;
        }

        [DataMember]
        public string ICCID
        {
            get;
            set;
        }

        /// <summary>
        /// The element name is taken from the property name as written, underscores included, so
        /// renaming it changes the wire contract.
        /// </summary>
        [DataMember]
        public string IMEI_MEID_ESN
        {
            get;
            set;
        }

        /// <summary>
        /// bool? rather than bool, so an unknown state can be null. The plain bool flags such as
        /// IsEncrypted read as false when absent.
        /// </summary>
        [DataMember]
        public bool? InRoaming
        {
            get;
            set;
        }

        [DataMember]
        public IEnumerable<DeviceIntegratedApplication> IntegratedApplications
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

        [DataMember]
        public bool IsEncrypted
        {
            get;
            set;
        }

        [DataMember]
        public bool IsOSSecure
        {
            get;
            set;
        }

        /// <summary>
        /// This and the agent connect and disconnect times stay null when the payload supplies no
        /// time.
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
        public string LastLoggedOnUser
        {
            get;
            set;
        }

        [DataMember]
        public string NetworkBSSID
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
        public string OEMVersion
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
        public DevicePasscodeStatus PasscodeStatus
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

        [DataMember]
        public string PhoneNumber
        {
            get;
            set;
        }

        [DataMember]
        public string SEForAndroidStatus
        {
            get;
            set;
        }

        [DataMember]
        public string SelectedApn
        {
            get;
            set;
        }

        [DataMember]
        public string SubscriberNumber
        {
            get;
            set;
        }

        [DataMember]
        public IEnumerable<DeviceApi> SupportedApis
        {
            get;
            set;
        }

        [DataMember]
        public string EFOTAFirmwareVersion
        {
            get;
            set;
        }

        [DataMember]
        public string CarrierCode
        {
            get;
            set;
        }

        /// <summary>
        /// DeviceFirmwareUpgrade has no DataContract attribute, so DataContractSerializer writes
        /// all of its public read/write properties rather than a chosen set.
        /// </summary>
        [DataMember]
        public DeviceFirmwareUpgrade DeviceFirmwareUpgrade
        {
            get;
            set;
        }

        /// <summary>
        /// This is the last member in source order. With no Order set, DataContractSerializer emits
        /// DeviceBase's members first and then this class's members alphabetically, so source order
        /// doesn't decide element order.
        /// </summary>
        [DataMember]
        public string BuildSecurityPatch
        {
            get;
            set;
        }
    }
}
