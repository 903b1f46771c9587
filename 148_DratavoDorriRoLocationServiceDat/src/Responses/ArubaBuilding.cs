namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

using System.Text.Json.Serialization;

/// <summary>
///     Represents building information for Aruba location services.
/// </summary>
/// <param name="CampusId">
///     The aggregator for all building IDs on a campus.
/// </param>
/// <param name="Id">
///     A unique identifier for a building.
/// </param>
/// <param name="Latitude">
///     The latitude expressed in WGS84 units.
/// </param>
/// <param name="Longitude">
///     The longitude expressed in WGS84 units.
/// </param>
/// <param name="Name">
///     A human-friendly identifier for this building.
/// </param>
public sealed record ArubaBuilding
{
    /// <inheritdoc cref="Id" />
    [JsonPropertyName("building_id")]
    public required string Id { get; init; }

    /// <inheritdoc cref="Name" />
    [JsonPropertyName("building_name")]
    public required string Name { get; init; }

    /// <inheritdoc cref="CampusId" />
    [JsonPropertyName("campus_id")]
    public required string CampusId { get; init; }

    /// <inheritdoc cref="Latitude" />
    [JsonPropertyName("latitude")]
    public double Latitude { get; init; }

    /// <inheritdoc cref="Longitude" />
    [JsonPropertyName("longitude")]
    public double Longitude { get; init; }
}
