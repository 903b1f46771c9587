namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;

/// <summary>
/// CiscoSpacesPositionUpdateRequest
/// </summary>
public record CiscoSpacesPositionUpdateRequest
{
    /// <summary>
    /// Gets the notifications.
    /// </summary>
    /// <value>
    /// The notifications.
    /// </value>
    public List<CiscoSpacesEvent> Notifications { get; init; } = [];
}
