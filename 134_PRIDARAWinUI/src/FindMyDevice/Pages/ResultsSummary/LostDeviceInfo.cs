using PRIDARA.WinUI.FindMyDevice.Enums;
using PRIDARA.WinUI.FindMyDevice.Models;

namespace PRIDARA.WinUI.FindMyDevice.Pages.ResultsSummary;

/// <summary>
/// Defines the network-related telemetry aggregated from the remote lost device throughout an interactive session with the user.
/// This includes physical network details retrieved locally + inferred network details retrieved from the remote lost devices + GeoIP coordinates.
/// </summary>
public record LostDeviceNetworkInfo
{
	/// <summary>
	/// Indicates the network carrier utilized by the lost device to connect to the internet.
	/// Multiple carriers could be returned if multiple networks on the lost device was used simultaneously.
	/// </summary>
	public required string Carrier { get; set; }
	
	/// <summary>
	/// Represents the SSID of the network that the lost device is physically connected to.
	/// The SSID will be represented as "N/A" (Not available) if the lost device isn't currently connected to any wireless service.
	/// </summary>
	public required string SSID { get; set; }

	/// <summary>
	/// Represents the MAC address of the network that the lost device is connected to.
	/// If the lost device was connected to multiple networks, multiple MAC addresses will be provided.
	/// </summary>
	public required string MAC { get; set; }

	/// <summary>
	/// Represents the lost device's public gateway IP.
	/// </summary>
	public required string PublicIP { get; set; }

	/// <summary>
	/// Represents the lost device's internal/private gateway IP.
	/// </summary>
	public required string InternalIP { get; set; }
}

/// <summary>
/// Defines the location-related telemetry aggregated from the remote lost device throughout an interactive session with the user.
/// This will include the physical location of the lost device, as well as a bounding box indicating the general area where the lost device
/// can be found.
/// </summary>
public record LostDeviceLocationInfo
{
	/// <summary>
	/// Indicates the physical location that the lost device is currently at.
	/// </summary>
	public required Coordinate Coordinate { get; set; }

	/// <summary>
	/// The human-readable address of where the lost device can be found.
	/// </summary>
	public required string Address { get; set; }

	/// <summary>
	/// Refer to https://wiki.openstreetmap.org/wiki/Bounding_box
	/// </summary>
	public required double[][][] GeoBounds { get; set; }
}
