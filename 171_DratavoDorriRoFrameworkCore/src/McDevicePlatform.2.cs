namespace Dratavo.DorriRo.Framework.Core
{
	using System.Diagnostics.CodeAnalysis;
	
	/// <summary>
	/// Device platform.
	/// </summary>
	[SuppressMessage("Microsoft.Naming", "CA1714:FlagsEnumsShouldHavePluralNames", Justification = "By design.")]
	public enum McDevicePlatform
	{
		/// <summary>
		/// Not specified.
		/// </summary>
		NotSpecified,

		/// <summary>
		/// Simulator.
		/// </summary>
		CESimulator = 2,

		#region Windows Mobile

		/// <summary>
		/// Old Windows CE .
		/// </summary>
		WindowsCE = 100,

		/// <summary>
		/// Hand-held PC.
		/// </summary>
		HPCPro = 101,

		/// <summary>
		/// Hand-held PC.
		/// </summary>
		HPC2000 = 102,

		/// <summary>
		/// Pocket PC.
		/// </summary>
		PocketPC = 103,

		/// <summary>
		/// Windows Mobile.
		/// </summary>
		WindowsMobile = 104,

		/// <summary>
		/// Smartphone.
		/// </summary>
		Smartphone = 105,

		/// <summary>
		/// Windows CE .
		/// </summary>
		WindowsCEDotNet = 106,

		#endregion

		#region Windows NT

		/// <summary>
		/// Windows.
		/// </summary>
		Windows = 200,

		/// <summary>
		/// Windows 95.
		/// </summary>
		Windows95 = 201,

		/// <summary>
		/// Windows 98.
		/// </summary>
		Windows98 = 202,

		/// <summary>
		/// Windows ME (Millennium Edition).
		/// </summary>
		WindowsME = 203,

		/// <summary>
		/// Windows NT 3.51.
		/// </summary>
		WindowsNT351 = 300,

		/// <summary>
		/// Windows NT 4.0 Domain Controller.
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
		/// Windows 2000 Domain Controller.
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
		/// Windows Server 2003.
		/// </summary>
		Windows2003Server = 330,
		
		/// <summary>
		/// Windows Vista.
		/// </summary>
		WindowsVista = 340,
		
		/// <summary>
		/// Windows Vista 64 bit.
		/// </summary>
		WindowsVista64 = 341,
		
		/// <summary>
		/// Windows 2008 Server.
		/// </summary>
		Windows2008Server = 350,
		
		/// <summary>
		/// Windows 2008 Server 64 bit.
		/// </summary>
		Windows2008Server64 = 351,
		
		/// <summary>
		/// Windows 2003 R2 Server.
		/// </summary>
		Windows2003ServerR2 = 352,
		
		/// <summary>
		/// Windows 2003 R2 Server 64 bit.
		/// </summary>
		Windows2003ServerR264 = 353,
		
		/// <summary>
		/// Windows 2003 Storage Server.
		/// </summary>
		Windows2003StorageServer = 354,
		
		/// <summary>
		/// Windows 2003 Storage Server 64 bit.
		/// </summary>
		Windows2003StorageServer64 = 355,
		
		/// <summary>
		/// Windows 7.
		/// </summary>
		WindowsSeven = 360,
		
		/// <summary>
		/// Windows 7 64 bit.
		/// </summary>
		WindowsSeven64 = 361,
		
		/// <summary>
		/// Windows 2008 R2 Server.
		/// </summary>
		Windows2008ServerR2 = 362,
		
		/// <summary>
		/// Windows 2008 R2 Server 64 bit.
		/// </summary>
		Windows2008ServerR264 = 363,

		/// <summary>
		/// Windows 8 (without .NET security framework upgrade).
		/// </summary>
		WindowsEight = 380,

		/// <summary>
		/// Windows 8 64 bit (without .NET security framework upgrade).
		/// </summary>
		WindowsEight64 = 381,

		/// <summary>
		/// Windows 2012 Server (without .NET security framework upgrade).
		/// </summary>
		Windows2012Server = 382,

		/// <summary>
		/// Windows 2012 Server 64 bit (without .NET security framework upgrade).
		/// </summary>
		Windows2012Server64 = 383,

		/// <summary>
		/// Windows 8.1 (without .NET security framework upgrade).
		/// </summary>
		WindowsEightOne = 384,

		/// <summary>
		/// Windows 8.1 64 bit (without .NET security framework upgrade).
		/// </summary>
		WindowsEightOne64 = 385,

		/// <summary>
		/// Windows 2012 R2 Server (without .NET security framework upgrade).
		/// </summary>
		Windows2012ServerR2 = 386,

		/// <summary>
		/// Windows 2012 R2 Server 64 bit (without .NET security framework upgrade).
		/// </summary>
		Windows2012ServerR264 = 387,

		/// <summary>
		/// Windows 10 (without .NET security framework upgrade).
		/// </summary>
		WindowsTen = 388,

		/// <summary>
		/// Windows 10 64 bit (without .NET security framework upgrade).
		/// </summary>
		WindowsTen64 = 389,

        /// <summary>
        /// Windows 2016 Server
        /// </summary>
        Windows2016Server = 390,

        /// <summary>
        /// Windows 2016 Server 64 bit
        /// </summary>
        Windows2016Server64 = 391,

        #endregion

		#region Android/iOS/Others

		/// <summary>
		/// Android smartphone.
		/// </summary>
		Android = 600,

		/// <summary>
		/// Apple iPhone.
		/// </summary>
		iOS = 700,

		/// <summary>
		/// Apple macOS.
		/// </summary>
		macOS = 710,
        
		/// <summary>
		/// Android smartphone.
		/// </summary>
		AndroidPlus = 800,

		#endregion

		#region Windows Phone

		/// <summary>
		/// Windows Phone.
		/// </summary>
		WindowsPhone = 1000,

		/// <summary>
		/// Windows RT.
		/// </summary>
		WindowsRT = 1001,

		/// <summary>
		/// Windows Phone 8.1 (without .NET security framework upgrade).
		/// </summary>
		WindowsPhone81 = 1002,

		/// <summary>
		/// Windows Phone 10 (without .NET security framework upgrade).
		/// </summary>
		WindowsPhone10 = 1003,

		/// <summary>
		/// Windows Desktop 10 (without .NET security framework upgrade).
		/// </summary>
		WindowsDesktop10 = 1004,

		/// <summary>
		/// Windows Phone Redstone 10.0.10240.x (without .NET security framework upgrade)
		/// </summary>
		WindowsPhone10RS1 = 1005,

		/// <summary>
		/// Windows Desktop Redstone 10.0.10240.x (without .NET security framework upgrade)
		/// </summary>
		WindowsDesktop10RS1 = 1006,

		/// <summary>
		/// Windows Holographic 10 (without .NET security framework upgrade).
		/// </summary>
		WindowsHolographic10 = 1007,

		/// <summary>
		/// Windows Holographic Redstone 10.0.10240.x (without .NET security framework upgrade).
		/// </summary>
		WindowsHolographic10RS1 = 1008,

		/// <summary>
		/// Max value for Windows Phone platforms.
		/// </summary>
		WindowsPhoneMax = 1200,

		#endregion

		/// <summary>
		/// Zebra printer.
		/// </summary>
		ZebraPrinter = 1300,

		#region Windows Runtime Phone

		/// <summary>
		/// Windows tablet and phone that runs on Windows Runtime.
		/// </summary>
		WindowsRuntime = 1400,

		/// <summary>
		/// Max value for Windows Runtime platforms.
		/// </summary>
		WindonwsRuntimeMax = 1500,

		#endregion
		
        #region Linux

        /// <summary>
        /// Linux is the only member without a documentation comment. Its value 1600 sits above
        /// every other band, so range checks that compare against WindowsPhoneMax (1200) or
        /// WindonwsRuntimeMax (1500) place it outside both. These numbers may be stored or
        /// exchanged as plain integers, so existing values should not be renumbered. New members
        /// need a value that is still unused and that falls outside any band a Max marker closes,
        /// unless they truly belong to that band.
        /// </summary>
        Linux = 1600, 

        #endregion
	}
}
