namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;

/// <summary>
///     Device information gathered from a client's Mobicontrol system. This data reflects how a device is identified and tracked by a
///     Mobicontrol server.
/// </summary>
public record McDeviceInfo
{
	/// <summary>
	///     The id of the MobiControl connection.
	/// </summary>
	public int McConnectionId { get; set; }

	/// <summary>
	///     Represents device id as tracked by MDM. This value is unique across to tenant
	/// </summary>
	public int DeviceId { get; set; }

	/// <summary>
	///     The device Wi-fi MAC address as reported by the client.
	/// </summary>
	public string Mac { get; set; } = string.Empty;

	/// <summary>
	///     The device id as tracked by the MobiControl client. This value is unique only for the client tenant.
	/// </summary>
	public string McDeviceId { get; set; } = string.Empty;

	/// <summary>
	///     The device's OS type (0=>Invalid;1=>WinCE;2=>Win32;3=>WinCEARM;4=>WinCEMIPS;5=>WinCELaptop;6=>SymbianS60;7=>SymbianS80;8=>Android;9=>VxWorks;10=>DOSx86;11=>Java;12=>iPhone;13=>Win32Desktop;
	///     14=>DELLOptiplex;15=>CiscoLMR;16=>WMAndroid;17=>Ios;18=>Nucleus;19=>VisaCom;20=>CheckpointPNEUX;21=>CheckpointPNEVX;22=>CheckpointPNEDX;
	///     23=>DeviceAgentService;24=>FleetAgentService;25=>WindowsMobile;26=>DellWyseX;27=>WFFService;28=>DeviceAgentServiceAndroid;29=>DeviceAgentServiceiOS;30=>MFDDevice;
	///     31=>MfdWindowsService;32=>MFDAndroid;33=>MFDiOS;34=>AndroidContainer;35=>AndroidContainerKiosk;36=>AndroidContainerPurpose;37=>DeviceAgentServiceUWP;38=>InfostationV46;39=>XperienceServer;40=>InfoStation;
	///     41=>DeviceAgentServiceFalcon;42=>InternetBrowser; 43=>MOTOTRBO; 44=>ZebraQNX;45=>DAService;
	/// </summary>
	public int OsId { get; set; }

	/// <summary>
	///     Represents device id as tracked by LANDANIX, this need to be passed while return/update device info
	/// </summary>
	public short LandanixId { get; set; }
}
