namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// A device specific client API.
    /// </summary>
    public enum DeviceApi
    {
        /// <summary>
        /// A type placeholder to be used when the device version is not yet known (e.g. just after registration).
        /// </summary>
        None = 0,

        /// <summary>
        /// SamsungMdmV1.
        /// </summary>
        SamsungMdmV1 = 801,

        /// <summary>
        /// SamsungMdmV2.
        /// </summary>
        SamsungMdmV2 = 802,

        /// <summary>
        /// SamsungMdmV21.
        /// </summary>
        SamsungMdmV21 = 803,

        /// <summary>
        /// SamsungMdmV3.
        /// </summary>
        SamsungMdmV3 = 804,

        /// <summary>
        /// SamsungMdmV4.
        /// </summary>
        SamsungMdmV4 = 805,

        /// <summary>
        /// SamsungMdmV401.
        /// </summary>
        SamsungMdmV401 = 806,

        /// <summary>
        /// SamsungMdmV5.
        /// </summary>
        SamsungMdmV5 = 807,

        /// <summary>
        /// SamsungMdmV55.
        /// </summary>
        SamsungMdmV55 = 808,

        /// <summary>
        /// SamsungMdmV57.
        /// </summary>
        SamsungMdmV57 = 809,

        /// <summary>
        /// SamsungRcV1.
        /// </summary>
        SamsungRcV1 = 810,

        /// <summary>
        /// Android for Work Remote Control V1 (Zebra Plus 2.6).
        /// </summary>
        AndroidRcPlus = 811,

        /// <summary>
        /// Android for Work Remote Control V1 (Zebra Plus 3.x).
        /// </summary>
        AndroidRcVirtualDisplay = 812,

        /// <summary>
        /// Android for Work Remote Control V1 (Zebra Plus 4.x).
        /// </summary>
        AndroidRcRemoteView = 813,

        /// <summary>
        /// Android for Work Remote Control V1 (Sony Remote control).
        /// </summary>
        AndroidSonyRc = 814,

        /// <summary>
        /// SamsungKnoxV1.
        /// </summary>
        SamsungKnoxV1 = 820,

        /// <summary>
        /// SamsungKnoxV2.
        /// </summary>
        SamsungKnoxV2 = 830,

        /// <summary>
        /// SamsungKnoxV22.
        /// </summary>
        SamsungKnoxV22 = 832,

        /// <summary>
        /// SamsungKnoxV23.
        /// </summary>
        SamsungKnoxV23 = 833,

        /// <summary>
        /// SamsungKnoxV24.
        /// </summary>
        SamsungKnoxV24 = 834,

        /// <summary>
        /// SamsungKnoxV30.
        /// </summary>
        SamsungKnoxV30 = 835,

        /// <summary>
        /// Android for Work version 0.
        /// </summary>
        Android22Enterprise = 900,

        /// <summary>
        /// Android for Work version 0.
        /// </summary>
        Android23Enterprise = 901,

        /// <summary>
        /// Android for Work version 0.
        /// </summary>
        Android30Enterprise = 902,

        /// <summary>
        /// Android for Work version 0.
        /// </summary>
        Android40Enterprise = 903,

        /// <summary>
        /// Android for Work version 0.
        /// </summary>
        Android41Enterprise = 904,

        /// <summary>
        /// Android for Work.
        /// </summary>
        AndroidGeneric = 910,

        /// <summary>
        /// Android Honeywell.
        /// </summary>
        GingerbreadHoneywell = 911,

        /// <summary>
        /// Android for Work LG MDM API level 1 & 2.
        /// </summary>
        AndroidLgMdm1 = 923,

        /// <summary>
        /// Android for Work LG MDM API level 1 & 2.
        /// </summary>
        AndroidLgMdm2 = 924,

        /// <summary>
        /// Android for Work LG MDM API level 1 & 2.
        /// </summary>
        AndroidLgMdm3 = 925,

        /// <summary>
        /// Lenovo MDM API level 4.0.
        /// </summary>
        AndroidLenovo40 = 927,

        /// <summary>
        /// Kyocera MDM API Feature level 1.0.
        /// </summary>
        AndroidKyoceraMdm1 = 930,

        /// <summary>
        /// Kyocera MDM API Feature level 2.0.
        /// </summary>
        AndroidKyoceraMdm2 = 931,

        /// <summary>
        /// Kyocera MDM API Feature level 3.0.
        /// </summary>
        AndroidKyoceraMdm3 = 932,

        /// <summary>
        /// Sony MDM API Feature level 1.0.
        /// </summary>
        AndroidSonyMdm1 = 940,

        /// <summary>
        /// Sony MDM API Feature level 2.0.
        /// </summary>
        AndroidSonyMdm2 = 941,

        /// <summary>
        /// Sony MDM API Feature level 3.0.
        /// </summary>
        AndroidSonyMdm3 = 942,

        /// <summary>
        /// Sony MDM API Feature level 4.0.
        /// </summary>
        AndroidSonyMdm4 = 943,

        /// <summary>
        /// Sony MDM API Feature level 7.0.
        /// </summary>
        AndroidSonyMdm7 = 946,

        /// <summary>
        /// Sony MDM API Feature level 7.1.
        /// </summary>
        AndroidSonyMdm71 = 947,

        /// <summary>
        /// Sony MDM API Feature level 8.0.
        /// </summary>
        AndroidSonyMdm8 = 948,

        /// <summary>
        /// Android for Work MX v1.0.
        /// </summary>
        AndroidMotorolaMX10 = 950,

        /// <summary>
        /// Android for Work MX v1.1.
        /// </summary>
        AndroidMotorolaMX11 = 951,

        /// <summary>
        /// Android for Work MX v1.2.
        /// </summary>
        AndroidMotorolaMX12 = 952,

        /// <summary>
        /// Android for Work MX v1.3.
        /// </summary>
        AndroidMotorolaMX13 = 953,

        /// <summary>
        /// Android for Work MX v3.2.1.
        /// </summary>
        AndroidMotorolaMX321 = 954,

        /// <summary>
        /// MSI SDK V1.0.
        /// </summary>
        AndroidMSI = 957,

        /// <summary>
        /// Casio SDK V1.0.
        /// </summary>
        AndroidCasioMdm1 = 980,

        /// <summary>
        /// Acer SDK V0.0.
        /// </summary>
        AndroidAcerMdm0 = 990,

        /// <summary>
        /// Amazon SDK V1.0.
        /// </summary>
        AndroidAmazonMdm1 = 1000,

        /// <summary>
        /// BQ SDK V1.0.
        /// </summary>
        AndroidBqMdm1 = 1010,

        /// <summary>
        /// Google Android Agent version compatible with 22-25 Google Android OS and all OEM SDKs.
        /// </summary>
        AndroidWorkCompatible = 1020,

        /// <summary>
        /// Google Android Agent version supports 25+ Android OS managed profiles on corporate owner devices.
        /// </summary>
        AndroidWorkManagedProfile = 1030,

        /// <summary>
        /// Google Android Agent version support 25+ Android OS managed devices on corporate owner devices.
        /// </summary>
        AndroidWorkManagedDevice = 1040,

        /// <summary>
        /// Android for Work MX v3.2.1; PLUS features.
        /// </summary>
        AndroidZebraMX321 = 1100,

        /// <summary>
        /// Zebra EMDK API Feature Level 3.2.1.
        /// </summary>
        AndroidZebraPlus = 1101,

        /// <summary>
        /// Android for Work LG MDM API Level 2.3.
        /// </summary>
        AndroidLgMdm23 = 1102,

        /// <summary>
        /// Zebra EMDK API Feature Level 3.2.1.
        /// </summary>
        AndroidZebraEmdk = 1103,

        /// <summary>
        /// API level v3.2.1; PLUS features; EMDK v5.0.
        /// </summary>
        AndroidZebraMX321WithDratavo10 = 1150,

        /// <summary>
        /// A type representing a DM agent for Android4Work having v6 version.
        /// </summary>
        AndroidDratavoMDM10 = 1200,

        /// <summary>
        /// A type representing a DM agent for Android4Work having v5 version.
        /// </summary>
        AndroidDratavoMDM11 = 1201,

        /// <summary>
        /// A type representing a MDM15-compliant agent with Plus module.
        /// </summary>
        AndroidPlusMDM15 = 1300,

        /// <summary>
        /// A type representing a MDM16-compliant agent with Plus module.
        /// </summary>
        AndroidPlusMDM16 = 1301,
    }
}
