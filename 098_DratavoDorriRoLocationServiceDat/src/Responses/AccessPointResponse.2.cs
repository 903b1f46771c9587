using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents the response from the Cisco Access Points API
/// </summary>
public record AccessPointResponse
{
    /// <summary>
    /// Indicated a friendly name for AP deployment
    /// </summary>
    public string DisplayName { get; init; } = string.Empty;

    /// <summary>
    /// Indicates the floor identifier where the AP is deployed
    /// </summary>
    public string FloorId { get; init; } = string.Empty;

    /// <summary>
    /// Indicates the AP model number
    /// </summary>
    public string Model { get; init; } = string.Empty;

    /// <summary>
    /// Indicates MAC Address of the AP
    /// </summary>
    public string RadioMacAddress { get; init; } = string.Empty;

    /// <summary>
    /// Reference coordinates for providing the coordinates of a client within a map
    /// </summary>
    public required MapCoordinates MapCoordinates { get; init; }
}
