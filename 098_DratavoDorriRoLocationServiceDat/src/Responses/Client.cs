using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents a single client device from the Cisco API response.
/// </summary>
public record Client
{
    /// <summary>
    /// Indicates a MAC address of the Client
    /// </summary>
    public string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Indicates the map that the device was located on.
    /// </summary>
    public string FloorId { get; init; } = string.Empty;

    /// <summary>
    /// True indicates the device is associated to a wireless device
    /// </summary>
    public bool Associated { get; init; } = false;

    /// <summary>
    /// Indicates the manufacturer of the wireless network card
    /// </summary>
    public string Manufacturer { get; init; } = string.Empty;

    /// <summary>
    /// Indicates the MAC Address of the Access Point the device is associated to.
    /// </summary>
    public string ApMacAddress { get; init; } = string.Empty;

    /// <summary>
    /// The SSID that the device is associated to
    /// </summary>
    public string Ssid { get; init; } = string.Empty;

    /// <summary>
    /// Indicates the coordinates of the mobile device
    /// </summary>
    public List<float> Coordinates { get; init; } = [];

    /// <summary>
    /// Indicates the Latitude and Longitude of the mobile device if the map is geo-rectified
    /// </summary>
    public List<double> GeoCoordinates { get; init; } = [];

    /// <summary>
    /// Indicates the confidence factor of the location
    /// </summary>
    public int ConfidenceFactor { get; init; } = 0;

    /// <summary>
    /// Indicates the MAX RSSI seen from any associated Access Point
    /// </summary>
    public MaxDetectedRssi? MaxDetectedRssi { get; init; }

    /// <summary>
    /// Indicates the last date and time the device was located.
    /// </summary>
    public DateTime LastLocatedAt { get; init; }
}
