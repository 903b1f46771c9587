namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position.Models;

/// <summary>
/// Model used by endpoints to update the position of a mobile device within a certain DRATAVO MobiControl installation.
/// </summary>
public record MobiControlPositionUpdate
{
    /// <summary>
    /// The DRATAVO MobiControl device ID.
    /// </summary>
    public int DeviceId { get; init; } = -1;

    /// <summary>
    /// The device latitude.
    /// </summary>
    public float Latitude { get; init; } = float.NaN;

    /// <summary>
    /// The device longitude.
    /// </summary>
    public float Longitude { get; init; } = float.NaN;

    /// <summary>
    /// The time when the position was recorded.
    /// </summary>
    public DateTime CollectionTimestamp { get; init; } = DateTime.MinValue;
}
