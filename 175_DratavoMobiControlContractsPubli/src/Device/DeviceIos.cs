/*
 * iOS device data contract. It derives from DeviceBase, fixes Kind to Apple in its constructor,
 * and adds activation lock, cellular and carrier, Exchange, iTunes account, supervision, lost
 * mode, roaming and management profile fields. All members are DataMember auto-properties with no
 * logic, read and written by the serializer by name. Many flags are bool?, so an unreported state
 * stays null. A few, such as IsEnrolled, IsEncrypted and PasscodeEnabled, are plain bool and read
 * as false when absent.
 */
using System;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// This shares the device namespace with DeviceBase. DeviceBase lists this type as a KnownType,
    /// which lets it travel wherever DeviceBase is declared.
    /// </summary>
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceIos : DeviceBase
    {
        public DeviceIos()
        {
            // Kind is Apple here, while DeviceMac sets Mac, so the two Apple-platform contracts
            // stay distinguishable by Kind.
            Kind = MobiControl.Enums.DeviceKind.Apple;
        }

        [DataMember]
        public string ActivationLockBypassCode
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable enum with the same name as the property; null means no bypass status was
        /// supplied.
        /// </summary>
        [DataMember]
        public ActivationLockBypassStatus? ActivationLockBypassStatus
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
        /// Nested Memory contract; it is null when the payload omits it, so reads need a null
        /// check.
        /// </summary>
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
        public string CarrierSettingsVersion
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
        public CellTechnologyType CellularTechnology
        {
            get;
            set;
        }

        /// <summary>
        /// Kept as a string, so a value such as "01" keeps its leading zero, which an int would
        /// lose.
        /// </summary>
        [DataMember]
        public string CurrentMCC
        {
            get;
            set;
        }

        [DataMember]
        public string CurrentMNC
        {
            get;
            set;
        }

        /// <summary>
        /// bool? keeps unknown distinct from disabled. VoiceRoamingEnabled and InRoaming follow the
        /// same pattern.
        /// </summary>
        [DataMember]
        public bool? DataRoamingEnabled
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

        [DataMember]
        public string FirmwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// Plain int, so zero is both the default and a possible reported value.
        /// </summary>
        [DataMember]
        public int HardwareEncryptionCaps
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
        /// The element name follows the property name exactly, underscores included, so renaming it
        /// changes the wire contract.
        /// </summary>
        [DataMember]
        public string IMEI_MEID_ESN
        {
            get;
            set;
        }

        [DataMember]
        public bool? InRoaming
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
        public bool? IsActivationLockEnabled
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
        public bool? IsDeviceLocatorServiceEnabled
        {
            get;
            set;
        }

        [DataMember]
        public bool? IsDoNotDisturbInEffect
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

        /// <summary>
        /// Plain bool, so a payload that omits it yields false.
        /// </summary>
        [DataMember]
        public bool IsEnrolled
        {
            get;
            set;
        }

        [DataMember]
        public bool? IsITunesStoreAccountActive
        {
            get;
            set;
        }

        [DataMember]
        public bool? IsMDMLostModeEnabled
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

        [DataMember]
        public bool? IsPersonalHotspotEnabled
        {
            get;
            set;
        }

        [DataMember]
        public bool? IsSupervised
        {
            get;
            set;
        }

        /// <summary>
        /// This only stores the string as given; no hashing happens in this class.
        /// </summary>
        [DataMember]
        public string ItunesIdHash
        {
            get;
            set;
        }

        /// <summary>
        /// This and the other DateTime? members stay null when the payload supplies no time.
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
        public DateTime? LastStatusUpdate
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
        public string ModelNumber
        {
            get;
            set;
        }

        [DataMember]
        public string ModemFirmwareVersion
        {
            get;
            set;
        }

        /// <summary>
        /// This is declared on each subtype rather than on DeviceBase, so a change here doesn't
        /// carry over to the other device contracts.
        /// </summary>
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

        /// <summary>
        /// Free-form string; this contract enforces no format.
        /// </summary>
        [DataMember]
        public string PhoneNumber
        {
            get;
            set;
        }

        [DataMember]
        public string ProductName
        {
            get;
            set;
        }

        [DataMember]
        public string SIMCarrierNetwork
        {
            get;
            set;
        }

        [DataMember]
        public string SubscriberMCC
        {
            get;
            set;
        }

        [DataMember]
        public string SubscriberMNC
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
        public string UserIdHash
        {
            get;
            set;
        }

        /// <summary>
        /// This is the last member in source order. With no Order set, it still serializes in
        /// alphabetical position after the DeviceBase members.
        /// </summary>
        [DataMember]
        public bool? VoiceRoamingEnabled
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable timestamps for the management profile; they stay null when the payload omits
        /// them.
        /// </summary>
        [DataMember]
        public DateTime? ManagementProfileUpdateTime
        {
            get;
            set;
        }

        /// <summary>
        /// A null expiry can't be compared to a date, so any expiry check has to handle the missing
        /// case first.
        /// </summary>
        [DataMember]
        public DateTime? ManagementProfileSigningCertificateExpiry
        {
            get;
            set;
        }
    }
}
