using System.Text.Json.Serialization;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Geometry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Models;

/// <summary>
/// CiscoSpacesEvent
/// </summary>
public sealed record CiscoSpacesEvent
{
    /// <summary>
    /// Gets the max detected RSSI.
    /// </summary>
    /// <value>
    /// The max detected RSSI.
    /// </value>
    public MaxDetectedRssi? MaxDetectedRssi { get; init; }

    /// <summary>
    /// Gets the floor uuid.
    /// </summary>
    /// <value>
    /// The floor uuid.
    /// </value>
    public string FloorUuid { get; init; } = string.Empty;

    /// <summary>
    /// Gets the type of the notification.
    /// </summary>
    /// <value>
    /// The type of the notification.
    /// </value>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventNotificationType NotificationType { get; init; }

    /// <summary>
    /// Gets the event identifier.
    /// </summary>
    /// <value>
    /// The event identifier.
    /// </value>
    public long EventId { get; init; }

    /// <summary>
    /// Gets the device identifier.
    /// </summary>
    /// <value>
    /// The device identifier.
    /// </value>
    public string? DeviceId { get; init; }

    /// <summary>
    /// Gets the last seen.
    /// </summary>
    /// <value>
    /// The last seen.
    /// </value>
    [JsonConverter(typeof(CiscoSpacesDateTimeConverter))]
    public DateTimeOffset LastSeen { get; init; }

    /// <summary>
    /// Gets the location coordinate.
    /// </summary>
    /// <value>
    /// The location coordinate.
    /// </value>
    public LocationCoordinate LocationCoordinate { get; init; }

    /// <summary>
    /// Gets or sets the geo coordinate.
    /// </summary>
    /// <value>
    /// The geo coordinate.
    /// </value>
    public GpsCoordinate GeoCoordinate { get; set; }

    /// <summary>
    /// Gets the confidence factor.
    /// </summary>
    /// <value>
    /// The confidence factor.
    /// </value>
    public float ConfidenceFactor { get; init; }

    /// <summary>
    /// Gets the boundary.
    /// </summary>
    /// <value>
    /// The boundary.
    /// </value>
    [JsonConverter(typeof(JsonStringEnumConverter))]
    public EventBoundary Boundary { get; init; }

    /// <summary>
    /// Gets a value indicating whether this <see cref="CiscoSpacesEvent"/> is associated.
    /// </summary>
    /// <value>
    ///   <c>true</c> if associated; otherwise, <c>false</c>.
    /// </value>
    public bool Associated { get; init; }

    /// <summary>
    /// Gets the current manufacturer.
    /// </summary>
    public string? Manufacturer { get; init; }
}
