using System;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;


/// <summary>
/// Represents an access point on a given floor and defined its attributes.
/// </summary>
public record AccessPointResponse
{
    /// <summary>
    /// The access point display name e.g. Entrance_AP_001.
    /// </summary>
    public string DisplayName { get; init; } = String.Empty;

    /// <summary>
    /// The floor id that the access point is deployed on.
    /// </summary>
    public string FloorId { get; init; } = String.Empty;

    /// <summary>
    /// The device model type e.g. AIR-AP1832I-B-K9.
    /// </summary>
    public string Model { get; init; } = String.Empty;

    /// <summary>
    /// The radio mac address.
    /// </summary>
    public string RadioMacAddress { get; init; } = String.Empty;

    /// <summary>
    /// The Map Coordinates of where the Access Point is deployed.
    /// </summary>
    public MapCoordinates MapCoordinates { get; init; }
}

/// <summary>
/// Represents an access point on Cisco cloud floor and defined its attributes.
/// </summary>
public class AccessPointResponseV2
{
    /// <summary>
    /// An X coordinate
    /// </summary>
    public float? X { get; init; }

    /// <summary>
    /// A dimension for <see cref="X"/>
    /// </summary>
    public string Unit { get; init; } = string.Empty;

    /// <summary>
    /// A Y coordinate
    /// </summary>
    public float? Y { get; init; }

    /// <summary>
    /// A device name
    /// </summary>
    public string Name { get; init; } = string.Empty;

    /// <summary>
    /// The device model
    /// </summary>
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// The device WiFi Radio MAC address
    /// </summary>
    public string MacAddress { get; init; } = string.Empty;
}
