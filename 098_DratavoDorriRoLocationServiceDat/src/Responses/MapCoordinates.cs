using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;

/// <summary>
/// Represents a data model for the map coordinates.
/// </summary>
public record MapCoordinates
{
    /// <summary>
    /// Gets or sets the X coordinate of the map.
    /// </summary>
    public float? X { get; set; }

    /// <summary>
    /// Gets or sets the Y coordinate of the map.
    /// </summary>
    public float? Y { get; set; }

    /// <summary>
    /// Gets or sets the Z coordinate of the map.
    /// </summary>
    public float Z { get; set; }

    /// <summary>
    /// Gets or sets the unit of the map.
    /// </summary>
    public string Unit { get; set; } = StringValueNormalizer.DefaultValue;
}
