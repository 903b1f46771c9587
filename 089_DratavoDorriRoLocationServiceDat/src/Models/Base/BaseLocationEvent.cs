using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

/// <summary>
/// Basic class to represent an Extreme event relative to a location.
/// </summary>
public record BaseLocationEvent : BaseExtremeEvent
{
    /// <summary>
    /// Gets or sets the square x coordinate of the event.
    /// </summary>
    public float SquareX { get; set; }

    /// <summary>
    /// Gets or sets the square y coordinate of the event.
    /// </summary>
    public float SquareY { get; set; }

    /// <summary>
    /// Gets or sets the confidence value of the event.
    /// </summary>
    [JsonConverter(typeof(StringToFloatConverter))]
    public float Confidence { get; set; }

    /// <summary>
    /// Gets or sets the location source of the event.
    /// </summary>
    public string LocSource { get; set; } = string.Empty;
}
