using System.Runtime.Serialization;

namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// device base  edition.
    /// </summary>
    [DataContract(Namespace = "http://dratavo.net/schemas/mobicontrol/deviceinformationmanagement")]
    public enum DeviceBaseEdition
    {
        /// <summary>
        /// The undefined platform, for example when there's no device info yet.
        /// </summary>
        [EnumMember]
        Undefined = 0,

        /// <summary>
        /// Win7 32-bit.
        /// </summary>
        [EnumMember]
        Ultimate = 1,

        /// <summary>
        /// Win7 Starter.
        /// </summary>
        [EnumMember]
        Starter = 2,

        /// <summary>
        /// Win8/8.1 Home.
        /// </summary>
        [EnumMember]
        Home = 3,

        /// <summary>
        /// Win7 32-bit, Win7 64-bit.
        /// </summary>
        [EnumMember]
        Professional = 4,

        /// <summary>
        /// Win7 Business.
        /// </summary>
        [EnumMember]
        Business = 5,

        /// <summary>
        /// Win7 32-bit Enterprise, Win7 64-bit Enterprise.
        /// </summary>
        [EnumMember]
        Enterprise = 6,

        /// <summary>
        /// Win7 Education.
        /// </summary>
        [EnumMember]
        Education = 7,

        /// <summary>
        /// Palm Mobile.
        /// </summary>
        [EnumMember]
        Mobile = 8,

        /// <summary>
        /// Palm Mobile Enterprise.
        /// </summary>
        [EnumMember]
        MobileEnterprise = 9,

        /// <summary>
        /// Windows 2003 Server, Windows 2008 Server, Win2000 Server, WinNT Server, Win2012 Server, Win2016 Server is installed on the system.
        /// </summary>
        [EnumMember]
        Server = 10,

        /// <summary>
        /// Hyper-V Server 2012 R2.
        /// </summary>
        [EnumMember]
        HyperV = 11,

        /// <summary>
        /// Windows 10 IoT edition..
        /// </summary>
        [EnumMember]
        IoT = 12,

        /// <summary>
        /// Windows 10 Holographic edition.
        /// </summary>
        [EnumMember]
        Holographic = 13,

        /// <summary>
        /// Windows 10 Professional S mode.
        /// </summary>
        [EnumMember]
        ProinSMode = 14,
    }
}
