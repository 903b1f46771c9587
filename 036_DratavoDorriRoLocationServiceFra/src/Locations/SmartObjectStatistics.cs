namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents statistics about SmartObjects on a specific floor.
/// </summary>
public record SmartObjectStatistics
{
    /// <summary>
    /// Gets the total number of cameras on the floor.
    /// </summary>
    public int TotalCameras { get; init; }

    /// <summary>
    /// Gets the total number of access points on the floor.
    /// </summary>
    public int TotalAccessPoints { get; init; }
}
