/*
 * Gives each device operating system and edition a fixed integer code, grouped in bands by family.
 * The 100s hold Windows CE, the 200s Windows 9x, and the 300s NT-based Windows desktop and server.
 * Android is 600, Apple platforms are in the 700s and AndroidPlus is 800. The 1000s hold Windows
 * Phone and other Microsoft mobile, ZebraPrinter is 1300, the 1400s hold Windows Runtime and Linux
 * is 1600. Every member has an explicit value, so the numbers, not the order of declaration,
 * define each platform.
 */
namespace Dratavo.DorriRo.Framework.Core
{
    /// <summary>
    /// This enum indicates the platform/OS of this device.
    /// </summary>
    public enum McDevicePlatform
    {
        /// <summary>
        /// Its value is 0, so default(McDevicePlatform) and any unassigned field read as
        /// NotSpecified. Code 1 is unused, and the next code is 2.
        /// </summary>
        NotSpecified = 0,

        CESimulator = 2, // First-generation simulator

        /// <summary>
        /// Windows CE generations take 100 to 106 in consecutive steps, and 107 onward in this band
        /// is unassigned.
        /// </summary>
        WindowsCE = 100,
        HPCPro = 101, // Handheld PC Pro, a.k.a. H/PC PRO, a.k.a. HPCPRO, a.k.a. P/HPC
        HPC2000 = 102, // Handheld PC 2000, a.k.a. H/PC 2000, a.k.a. HPC2000, a.k.a. P/HPC 2000
        PocketPC = 103, // a.k.a. Pocket PC 2000
        WindowsMobile = 104, // a.k.a. Pocket PC 2003, a.k.a. Windows Mobile 2003
        Smartphone = 105, // a.k.a. Smartphone 2003
        WindowsCEDotNet = 106, // a.k.a. Windows CE .NET, aka WinCE 4.x

        /// <summary>
        /// In the 200 to 203 band, Windows is the plain NT code and the rest are the 9x line.
        /// </summary>
        Windows = 200, // In particular, MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        Windows95 = 201, // MC_OS_VERSION_INFO::dwMajorVersion = 4
        Windows98 = 202, // MC_OS_VERSION_INFO::dwMajorVersion = 4
        WindowsME = 203, // MC_OS_VERSION_INFO::dwMajorVersion = 4

        // WinNT 4.0
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 4
        WindowsNT351 = 300, // MC_OS_VERSION_INFO::dwMinorVersion = 51
        /// <summary>
        /// NT 4.0 has one code for each role (domain controller, server, workstation), so the role
        /// is part of the platform value rather than a separate field.
        /// </summary>
        WindowsNT40DomainController = 301, // MC_OS_VERSION_INFO::dwMinorVersion = 0, it is a domain controller
        WindowsNT40Server = 302, // MC_OS_VERSION_INFO::dwMinorVersion = 0, it is a server
        WindowsNT40Workstation = 303, // MC_OS_VERSION_INFO::dwMinorVersion = 0, it is a workstation

        // Win2000
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 5
        // MC_OS_VERSION_INFO::dwMinorVersion = 0
        Windows2000DomainController = 310, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER
        Windows2000Server = 311, // MC_OS_VERSION_INFO::wProductType = VER_NT_SERVER or VER_NT_WORKSTATION
        Windows2000Professional = 312, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION

        // WinXP + Win2003
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 5
        // MC_OS_VERSION_INFO::dwMinorVersion = 1 -- WinXP or 2 -- Win2003
        WindowsXPProfessional = 320, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION, wSuiteMask & VER_SUITE_PERSONAL
        WindowsXPHome = 321, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION, !wSuiteMask & VER_SUITE_PERSONAL

        // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        Windows2003Server = 330, // !wSuiteMask & VER_SUITE_BLADE
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 6
        // MC_OS_VERSION_INFO::dwMinorVersion = 0

        WindowsVista = 340, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        /// <summary>
        /// From the Vista codes on, a 64-bit edition is its 32-bit code plus one: 340/341, 350/351
        /// and so on up to 390/391. Every odd value from 341 to 391 is a 64-bit variant.
        /// </summary>
        WindowsVista64 = 341,// WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        Windows2008Server = 350, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER, !wSuiteMask & VER_SUITE_BLADE
        Windows2008Server64 = 351, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER, !wSuiteMask & VER_SUITE_BLADE
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 5
        // MC_OS_VERSION_INFO::dwMinorVersion = 2
        // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER, !wSuiteMask & VER_SUITE_BLADE or wSuiteMask & VER_SUITE_WH_SERVER
        Windows2003ServerR2 = 352,	// MC_OS_VERSION_INFO::wSuiteMask = VER_SUITE_STORAGE_SERVER
        /// <summary>
        /// Codes do not follow release order. These 2003 variants, 352 to 355, come after the 2008
        /// codes 350 and 351, so comparing numbers cannot tell which release is newer.
        /// </summary>
        Windows2003ServerR264 = 353, // WowProcess64 = true, MC_OS_VERSION_INFO::wSuiteMask = VER_SUITE_STORAGE_SERVER
        Windows2003StorageServer = 354,
        Windows2003StorageServer64 = 355, // WowProcess64 = true
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 6
        // MC_OS_VERSION_INFO::dwMinorVersion = 1
        WindowsSeven = 360, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        WindowsSeven64 = 361, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        Windows2008ServerR2 = 362, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER, still Win2008 R2
        Windows2008ServerR264 = 363, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER, still Win2008 R2
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 6
        // MC_OS_VERSION_INFO::dwMinorVersion = 2
        WindowsEight = 380, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        /// <summary>
        /// The band from 380 to 391 holds Windows 8, 8.1 and 10 with their server counterparts,
        /// four codes per version and no gaps.
        /// </summary>
        WindowsEight64 = 381, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        Windows2012Server = 382, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        Windows2012Server64 = 383, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 6
        // MC_OS_VERSION_INFO::dwMinorVersion = 3
        WindowsEightOne = 384, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        WindowsEightOne64 = 385, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        Windows2012ServerR2 = 386, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        Windows2012ServerR264 = 387, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        //--------------------------------------------------------
        // MC_OS_VERSION_INFO::dwPlatformId = VER_PLATFORM_WIN32_NT
        // MC_OS_VERSION_INFO::dwMajorVersion = 10
        // MC_OS_VERSION_INFO::dwMinorVersion = 0
        WindowsTen = 388, // MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        WindowsTen64 = 389, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_WORKSTATION
        Windows2016Server = 390, // MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        Windows2016Server64 = 391, // WowProcess64 = true, MC_OS_VERSION_INFO::wProductType = VER_NT_DOMAIN_CONTROLLER or VER_NT_SERVER
        //-------------------------------------------------------
        Android = 600,

        /// <summary>
        /// Apple platforms share the 700s, with iOS at 700 and macOS at 710.
        /// </summary>
        iOS = 700,

        macOS = 710,

        /// <summary>
        /// AndroidPlus has its own code, 800, apart from Android's 600, so the two never compare
        /// equal.
        /// </summary>
        AndroidPlus = 800, // New for Android v8 and up, builds upon previous Android support (for migration purposes)

        // Microsoft Mobile
        // Keeping the prior classic codes to maintain backwards compatibility
        WindowsPhone = 1000,
        WindowsRT = 1001,
        WindowsPhone81 = 1002,
        WindowsPhone10 = 1003,
        WindowsDesktop10 = 1004,
        WindowsPhone10RS1 = 1005,
        WindowsDesktop10RS1 = 1006,
        WindowsHolographic10 = 1007,	// HoloLens RTM wave 1
        WindowsHolographic10RS1 = 1008,

        /// <summary>
        /// WindowsPhone through WindowsHolographic10RS1 use 1000 to 1008 in sequence.
        /// WindowsPhoneMax at 1200 lies above them all and leaves 1009 to 1199 unassigned.
        /// </summary>
        WindowsPhoneMax = 1200,

        ZebraPrinter = 1300,

        /// <summary>
        /// WindowsRuntime and WindonwsRuntimeMax are 1400 and 1500, and the codes between them are
        /// unassigned.
        /// </summary>
        WindowsRuntime = 1400,
        WindonwsRuntimeMax = 1500,

        /// <summary>
        /// Linux, at 1600, is the highest code, and the trailing comma lets new members be added
        /// after it.
        /// </summary>
        Linux = 1600,
    }
}
