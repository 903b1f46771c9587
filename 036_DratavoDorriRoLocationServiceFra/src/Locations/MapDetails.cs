using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

/// <summary>
/// Represents the details of a map for a map element
/// </summary>
public record MapDetails
{
    /// <summary>
    /// Gets or sets the length of the map
    /// </summary>
    /// <remarks>The default value is <c>0.0</c></remarks>
    public float Length { get; set; }

    /// <summary>
    /// Gets or sets the width of the map.
    /// </summary>
    /// <remarks>The default value is <c>0.0</c></remarks>
    public float Width { get; set; }

    /// <summary>
    /// Gets or sets the horizontal position of the map.
    /// </summary>
    /// <remarks>The default value is <c>0.0</c></remarks>
    public float OffsetX { get; set; }

    /// <summary>
    /// Gets or sets the vertical position of the map.
    /// </summary>
    /// <remarks>The default value is <c>0.0</c></remarks>
    public float OffsetY { get; set; }

    /// <summary>
    /// Gets or sets the image of the map
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public MapImage? Image { get; set; }

    /// <summary>
    /// Defines which <see cref="UnitOfMeasurement"/> type is used for the values of the map representation.
    /// </summary>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public UnitOfMeasurement? Units { get; set; }
}
