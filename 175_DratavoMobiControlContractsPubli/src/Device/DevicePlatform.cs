namespace Dratavo.MobiControl.Contracts.PublicApi.Device
{
    /// <summary>
    /// Represents a device's platform.
    /// </summary>
    public enum DevicePlatform
    {
        /// <summary>
        /// Unknown platform.
        /// </summary>
        Unknown = 1,

        /// <summary>
        /// CE for Simulator.
        /// </summary>
        CESimulator = 2,

        /// <summary>
        /// DOS platform.
        /// </summary>
        DOS = 10,

        /// <summary>
        /// Microsoft Windows CE.
        /// </summary>
        WindowsCE = 100,

        /// <summary>
        /// Windows Pocket PC.
        /// </summary>
        HPCPro = 101,

        /// <summary>
        /// Windows Pocket PC 2000.
        /// </summary>
        HPC2000 = 102,

        /// <summary>
        /// Microsoft Windows CE - Pocket PC.
        /// </summary>
        PocketPC = 103,

        /// <summary>
        /// Microsoft Windows Mobile.
        /// </summary>
        WindowsMobile = 104,

        /// <summary>
        /// Microsoft Mobile Phone.
        /// </summary>
        Smartphone = 105,

        /// <summary>
        /// Microsoft Windows CE .NET.
        /// </summary>
        WindowsCEDotNet,

        /// <summary>
        /// Microsoft Windows 32bit.
        /// </summary>
        Windows = 200,

        /// <summary>
        /// Windows 95, Windows 95 OEM service release 1 (95A), Windows 95 OEM service release 2 (95B), Windows 98, Windows 98 Second Edition, or Windows Millennium.
        /// </summary>
        Windows95 = 201,

        /// <summary>
        /// Windows 98, Windows 98 Second Edition.
        /// </summary>
        Windows98 = 202,

        /// <summary>
        /// Windows Me: Windows Millennium Edition. Windows Me is based on the Windows 98 code base.
        /// </summary>
        WindowsME = 203,

        /// <summary>
        /// Windows NT 3.51, Windows NT 4.0, Windows 2000, Windows XP, Windows Server 2003 family, Windows Vista, or Windows Server 2008 is installed on the system.
        /// </summary>
        WindowsNT351 = 300,

        /// <summary>
        /// Windows NT 4.0 Primary Domain Controller.
        /// </summary>
        WindowsNT40DomainController = 301,

        /// <summary>
        /// Windows NT 4.0 Server.
        /// </summary>
        WindowsNT40Server = 302,

        /// <summary>
        /// Windows NT 4.0 Workstation.
        /// </summary>
        WindowsNT40Workstation = 303,

        /// <summary>
        /// Windows 2000 Primary Domain Controller.
        /// </summary>
        Windows2000DomainController = 310,

        /// <summary>
        /// Windows 2000 Server.
        /// </summary>
        Windows2000Server = 311,

        /// <summary>
        /// Windows 2000 Professional.
        /// </summary>
        Windows2000Professional = 312,

        /// <summary>
        /// Windows XP Professional.
        /// </summary>
        WindowsXPProfessional = 320,

        /// <summary>
        /// Windows XP Home.
        /// </summary>
        WindowsXPHome = 321,

        /// <summary>
        /// Windows Server 2003 family.
        /// </summary>
        Windows2003Server = 330,

        /// <summary>
        /// Windows Vista.
        /// </summary>
        WindowsVista = 340,

        /// <summary>
        /// Windows Vista 64-bit.
        /// </summary>
        WindowsVista64 = 341,

        /// <summary>
        /// Windows Server 2008.
        /// </summary>
        Windows2008Server = 350,

        /// <summary>
        /// Windows Server 2008 64-bit.
        /// </summary>
        Windows2008Server64 = 351,

        /// <summary>
        /// Windows 7.
        /// </summary>
        WindowsSeven = 360,

        /// <summary>
        /// Windows 7 64-Bit.
        /// </summary>
        WindowsSeven64 = 361,

        /// <summary>
        /// Windows Server 2008 R2 64-bit.
        /// </summary>
        Windows2008ServerR2 = 362,

        /// <summary>
        /// Windows Server 2008 R2 64-bit.
        /// </summary>
        Windows2008ServerR264 = 363,

        /// <summary>
        /// Windows 8.
        /// </summary>
        WindowsEight = 380,

        /// <summary>
        /// Windows 8 64-Bit.
        /// </summary>
        WindowsEight64 = 381,

        /// <summary>
        /// Windows Server 2012 64-bit.
        /// </summary>
        Windows2012Server = 382,

        /// <summary>
        /// Windows Server 2012 64-bit.
        /// </summary>
        Windows2012Server64 = 383,

        /// <summary>
        /// Windows 8.1.
        /// </summary>
        WindowsEightOne = 384,

        /// <summary>
        /// Windows 8.1 64-Bit.
        /// </summary>
        WindowsEightOne64 = 385,

        /// <summary>
        /// Windows Server 2012 R2 64-bit.
        /// </summary>
        Windows2012ServerR2 = 386,

        /// <summary>
        /// Windows Server 2012 R2 64-bit.
        /// </summary>
        Windows2012ServerR264 = 387,

        /// <summary>
        /// Windows 10.
        /// </summary>
        WindowsTen = 388,

        /// <summary>
        /// Windows 10 64-Bit.
        /// </summary>
        WindowsTen64 = 389,

        /// <summary>
        /// Windows Server 2016.
        /// </summary>
        Windows2016Server = 390,

        /// <summary>
        /// Windows Server 2016 64-bit.
        /// </summary>
        Windows2016Server64 = 391,

        /// <summary>
        /// Hand Held Products Imager.
        /// </summary>
        HHPImager = 500,

        /// <summary>
        /// Android.
        /// </summary>
        Android = 600,

        /// <summary>
        /// iPhone/iPod Touch.
        /// </summary>
        iOS = 700,

        /// <summary>
        /// iPad.
        /// </summary>
        iMac = 710,

        /// <summary>
        /// Android Windows Agent
        /// </summary>
        AndroidPlus = 800,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent platform type.
        /// </summary>
        ScannerPlatformGeneral = 900,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent - Windows Device Manager platform type.
        /// </summary>
        WindowsSeven32BitDeviceManager = 901,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent - Windows Device Manager platform type.
        /// </summary>
        WindowsSeven64BitDeviceManager = 902,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent- Windows Device Manager platform type.
        /// </summary>
        WindowsXPDeviceManager = 903,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent - Windows Device Manager platform type.
        /// </summary>
        WEPosDeviceManager = 904,

        /// <summary>
        /// Scanner using MobiControl Scanner Agent - Windows Device Manager platform type.
        /// </summary>
        PosReadyDeviceManager = 905,

        /// <summary>
        /// Remote Control Service.
        /// </summary>
        RemHub = 910,

        /// <summary>
        /// Remote Control Scanner.
        /// </summary>
        RemScanner = 920,

        /// <summary>
        /// Remote Control BiopticScanner.
        /// </summary>
        RemBiopticScanner = 930,

        /// <summary>
        /// Remote Control Default reserve range for expansion.
        /// </summary>
        RemMaximal = 999,

        /// <summary>
        /// Windows Phone OS.
        /// </summary>
        WindowsPhone = 1000,

        /// <summary>
        /// Windows RT OS.
        /// </summary>
        WindowsRT = 1001,

        /// <summary>
        /// Windows Phone 8.1 OS.
        /// </summary>
        WindowsPhone81 = 1002,

        /// <summary>
        /// Windows Phone 10 OS.
        /// </summary>
        WindowsPhone10 = 1003,

        /// <summary>
        /// Windows Desktop 10 OS.
        /// </summary>
        WindowsDesktop10 = 1004,

        /// <summary>
        /// Windows Phone 10 RS1 OS.
        /// </summary>
        WindowsPhone10RS1 = 1005,

        /// <summary>
        /// Windows Desktop 10 RS1 OS.
        /// </summary>
        WindowsDesktop10RS1 = 1006,

        /// <summary>
        /// Microsoft Windows Holographic 10.
        /// </summary>
        WindowsHolographic10 = 1007,

        /// <summary>
        /// Microsoft Windows Holographic 10 RS1.
        /// </summary>
        WindowsHolographic10RS1 = 1008,

        /// <summary>
        /// Windows Phone Max OS.
        /// </summary>
        WindowsPhoneMax = 1200,

        /// <summary>
        /// Zebra print
        /// </summary>
        ZebraPrinter = 1300,

        /// <summary>
        /// Windows Runtime OS.
        /// </summary>
        WindowsRuntime = 1400,

        /// <summary>
        /// Windows Runtime OS Max.
        /// </summary>
        WindowsRuntimeMax = 1500,

        /// <summary>
        /// Linux OS.
        /// </summary>
        Linux = 1600,
    }
}
