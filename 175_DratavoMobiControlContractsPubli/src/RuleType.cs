/*
 * Rule type codes. Members are not declared in numeric order and none is zero, so a default
 * RuleType matches no name.
 */
namespace Dratavo.MobiControl.Contracts.PublicApi
{
    /// <summary>
    /// RuleType matches CG_RULE_TYPE documented in MobiControl SDK
    /// </summary>
    public enum RuleType
    {
        /// <summary>
        /// CommonAlert is declared first but holds 10, not the lowest value, which is 2.
        /// </summary>
        CommonAlert = 10,

        WindowsCEAddDevices = 2,

        FileSync = 5,

        WindowsCEDeviceRelocation = 7,

        DataCollection = 8,

        iOSAddDevices = 11,

        iOSApplicationCatalog = 12,

        AndroidAddDevices = 13,

        AndroidApplicationCatalog = 14,

        WindowsDesktopAddDevices = 18,

        WindowsDesktopDeviceRelocation = 19,

        AndroidSamsungAddDevices = 21,

        ScannersAddDevices = 22,

        TermsAndConditions = 23,

        TEM = 24,

        AndroidSamsungDeviceRelocation = 25,

        WindowsPhoneAddDevices = 26,

        WindowsPhoneApplicationCatalog = 31,

        WindowsPhoneDeviceRelocation = 32,

        PrinterAddDevices = 50,

        LinuxAddDevices = 60,

        LinuxDeviceRelocation = 62,

        /// <summary>
        /// 0x2715 is 10005 in decimal and the following 0x2723 is 10019, far above the other codes.
        /// </summary>
        ContentManagement = 0x2715,

        FilterRelocate = 0x2723
    }
}
