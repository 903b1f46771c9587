namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

using System.Text.Json.Serialization;

/// <summary>
///     Represents a floor in Aruba location services.
/// </summary>
/// <param name="BuildingId">
///     The building to which the floor belongs.
/// </param>
/// <param name="CeilingHeight">
///     The ceiling height of the floor expressed in units represented by the floor.
/// </param>
/// <param name="FloorLength">
///     The length of the floor expressed in units represented by the floor.
/// </param>
/// <param name="FloorLevel">
///     A numeric representation of the level of the floor in its associated building. For basement levels, use negative
///     integers.
/// </param>
/// <param name="FloorWidth">
///     The width of the floor expressed in units represented by the floor.
/// </param>
/// <param name="Id">
///     A unique identifier for the floor.
/// </param>
/// <param name="Name">
///     A human-friendly identifier for this floor.
/// </param>
/// <param name="Units">
///     The metric system used to represent floor data. For instance, feet or meters.
/// </param>
public sealed record ArubaFloor
{
    /// <inheritdoc cref="Id" />
    [JsonPropertyName("floor_id")]
    public required string Id { get; init; }

    /// <inheritdoc cref="Name" />
    [JsonPropertyName("floor_name")]
    public required string Name { get; init; }

    /// <inheritdoc cref="BuildingId" />
    [JsonPropertyName("building_id")]
    public required string BuildingId { get; init; }

    /// <inheritdoc cref="FloorLevel" />
    [JsonPropertyName("floor_level")]
    public float FloorLevel { get; init; }

    /// <inheritdoc cref="FloorWidth" />
    [JsonPropertyName("floor_width")]
    public float FloorWidth { get; init; }

    /// <inheritdoc cref="FloorLength" />
    [JsonPropertyName("floor_length")]
    public float FloorLength { get; init; }

    /// <inheritdoc cref="CeilingHeight" />
    [JsonPropertyName("ceiling_height")]
    public float CeilingHeight { get; init; }

    /// <inheritdoc cref="Units" />
    [JsonPropertyName("units")]
    public required string Units { get; init; }
}
