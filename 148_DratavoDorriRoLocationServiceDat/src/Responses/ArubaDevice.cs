namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

using System.Text.Json.Serialization;

/// <summary>
///     Represents device information for Aruba location services.
/// </summary>
/// <param name="Associated">
///     A flag to tell if the client is associated to an access point.
/// </param>
/// <param name="BuildingId">
///     The aggregator for all Building IDs of the building on which the device is currently positioned.
/// </param>
/// <param name="CampusId">
///     The aggregator for all Campus IDs of the campus on which the device is currently positioned.
/// </param>
/// <param name="DeviceMac">
///     Device MAC address.
/// </param>
/// <param name="ErrorLevel">
///     The error level for the API. Higher numbers are less accurate. Refer to Aruba's developer guide for up-to-date
///     documentation.
/// </param>
/// <param name="FloorId">
///     The aggregator for all Floor IDs of the floor on which the device is currently positioned.
/// </param>
/// <param name="Unit">
///     The conversion metric of the <see cref="X" /> and <see cref="Y" /> position coordinates.
/// </param>
/// <param name="X">
///     The position with respect to the X axis according to the <see cref="Unit" />
/// </param>
/// <param name="Y">
///     The position with respect to the Y axis according to the <see cref="Unit" />
/// </param>
public sealed record ArubaDevice
{
    /// <inheritdoc cref="X" />
    [JsonPropertyName("x")]
    public required float X { get; init; }

    /// <inheritdoc cref="Y" />
    [JsonPropertyName("y")]
    public required float Y { get; init; }

    /// <inheritdoc cref="Unit" />
    [JsonPropertyName("units")]
    public required string Unit { get; init; }

    /// <inheritdoc cref="ErrorLevel" />
    [JsonPropertyName("error_level")]
    public required int ErrorLevel { get; init; }

    /// <inheritdoc cref="CampusId" />
    [JsonPropertyName("campus_id")]
    public required string CampusId { get; init; }

    /// <inheritdoc cref="BuildingId" />
    [JsonPropertyName("building_id")]
    public required string BuildingId { get; init; }

    /// <inheritdoc cref="FloorId" />
    [JsonPropertyName("floor_id")]
    public required string FloorId { get; init; }

    /// <inheritdoc cref="Associated" />
    [JsonPropertyName("associated")]
    public required bool Associated { get; init; }

    /// <inheritdoc cref="DeviceMac" />
    [JsonPropertyName("device_mac")]
    public required string DeviceMac { get; init; }
}
