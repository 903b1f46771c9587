using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Json;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position.Models.Base;

/// <summary>
/// Basic class to represent an Extreme event.
/// </summary>
public record BaseExtremeEvent
{
    /// <summary>
    /// Gets or sets the mac address of the device.
    /// </summary>
    public string ClientMac { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the mac address of the sensor.
    /// </summary>
    public string SensorMac { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the time the event was generated.
    /// </summary>
    [JsonConverter(typeof(StringToLongConverter))]
    public long Timestamp { get; set; }

    /// <summary>
    /// Gets or sets the last time the event was seen.
    /// </summary>
    [JsonConverter(typeof(StringToLongConverter))]
    public long LastSeen { get; set; }

    /// <summary>
    /// Gets or sets the type of event.
    /// </summary>
    public string EventType { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the floor identifier of the event.
    /// </summary>
    [JsonIgnore]
    public Guid? FloorId { get; set; }

    /// <summary>
    /// Gets or sets the name of the floor plan.
    /// </summary>
    public string FloorName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the site name.
    /// </summary>
    public string SiteName { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the x coordinate of the event.
    /// </summary>
    public float? X { get; set; }

    /// <summary>
    /// Gets or sets the y coordinate of the event.
    /// </summary>
    public float? Y { get; set; }

    /// <summary>
    /// Gets or sets the floor plan details of the event.
    /// </summary>
    [JsonInclude]
    [JsonPropertyName("floorPlanDetails")]
    public FloorPlanDetails FloorPlanDetails { get; set; }

    /// <summary>
    /// Gets the event time.
    /// </summary>
    public virtual long EventTime => LastSeen == 0 ? Timestamp : LastSeen;
}
