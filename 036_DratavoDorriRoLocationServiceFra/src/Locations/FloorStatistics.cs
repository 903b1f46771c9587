using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
///     On-Prem model for floor summary
/// </summary>
public record FloorStatistics
{
    /// <summary>
    ///     Number of devices present on floor
    /// </summary>
    public DeviceStatistics? Devices { get; set; }
    /// <summary>
    ///     Number of Smart objects present on floor
    /// </summary>
    public required SmartObjectStatistics SmartObjects { get; set; }
    /// <summary>
    /// Identifier of location
    /// </summary>
    public Guid LocationId { get; set; }
}
