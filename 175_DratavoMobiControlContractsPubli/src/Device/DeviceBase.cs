/*
 * Root device data contract holding the fields shared by every platform: identity, name, kind,
 * family, platform, compliance, enrollment time, network identifiers and custom attributes. The
 * KnownType list lets the serializer read or write any listed subtype wherever a member is
 * declared as DeviceBase. A subtype left off the list fails to serialize polymorphically.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Each new device subclass needs an entry here. DataContractSerializer rejects an unlisted
    /// derived type when the declared type is DeviceBase.
    /// </summary>
    [KnownType(typeof(DeviceAndroidForWork))]
    [KnownType(typeof(DeviceAndroidElm))]
    [KnownType(typeof(DeviceAndroidKnox))]
    [KnownType(typeof(DeviceAndroidPlus))]
    [KnownType(typeof(DeviceAndroidGeneric))]
    [KnownType(typeof(DeviceIos))]
    [KnownType(typeof(DeviceMac))]
    [KnownType(typeof(DeviceWindowsCE))]
    [KnownType(typeof(DeviceWindowsDesktop))]
    [KnownType(typeof(DeviceWindowsDesktopLegacy))]
    [KnownType(typeof(DeviceWindowsPhone))]
    [KnownType(typeof(DeviceZebraPrinter))]
    [KnownType(typeof(DeviceLinux))]
    [KnownType(typeof(DeviceWindowsHoloLens))]
    [DataContract(Namespace = "http://schemas.example/mobicontrol/deviceinformationmanagement/codegeneration/dataaccess/contracts")]
    public class DeviceBase
    {
        /// <summary>
        /// Each subtype constructor shown sets this to its own kind, so readers can branch on it
        /// without a type check. A plain DeviceBase keeps the enum's default value.
        /// </summary>
        [DataMember]
        public MobiControl.Enums.DeviceKind Kind
        {
            get;
            set;
        }

        /// <summary>
        /// Plain bool, so an unset value reads as false.
        /// </summary>
        [DataMember]
        public bool ComplianceStatus
        {
            get;
            set;
        }

        [DataMember]
        public IEnumerable<ComplianceItem> ComplianceItems
        {
            get;
            set;
        }

        [DataMember]
        public string DeviceId
        {
            get;
            set;
        }

        [DataMember]
        public string DeviceName
        {
            get;
            set;
        }

        /// <summary>
        /// Nullable; it stays null when no enrollment time is supplied.
        /// </summary>
        [DataMember]
        public DateTime? EnrollmentTime
        {
            get;
            set;
        }

        [DataMember]
        public MobiControl.Enums.DeviceFamily Family
        {
            get;
            set;
        }

        [DataMember]
        public string HostName
        {
            get;
            set;
        }

        [DataMember]
        public bool IsAgentOnline
        {
            get;
            set;
        }

        /// <summary>
        /// Written on one line but still an auto-property; it is null when the payload omits it.
        /// </summary>
        [DataMember]
        public IEnumerable<DeviceCustomAttribute> CustomAttributes
        {
            get; set;
        }

        [DataMember]
        public string MACAddress
        {
            get;
            set;
        }

        [DataMember]
        public string Manufacturer
        {
            get;
            set;
        }

        [DataMember]
        public DeviceMode Mode
        {
            get;
            set;
        }

        [DataMember]
        public string Model
        {
            get;
            set;
        }

        [DataMember]
        public string OSVersion
        {
            get;
            set;
        }

        [DataMember]
        public string Path
        {
            get;
            set;
        }

        [DataMember]
        public DevicePlatform Platform
        {
            get;
            set;
        }

        [DataMember]
        public string ServerName
        {
            get;
            set;
        }
    }
}
