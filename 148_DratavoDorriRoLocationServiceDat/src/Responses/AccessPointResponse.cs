/*
 * Holds the JSON body of an Aruba access-point listing for one floor. It carries the floor, its
 * access points, and the count that Aruba reports.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses;

public sealed record AccessPointResponse : IArubaResponse<ArubaAccessPoint>
{
    [JsonPropertyName("floor")]
    public required ArubaFloor Floor { get; init; }

    /// <summary>
    /// Stays an empty list when the JSON has no access_points property.
    /// </summary>
    [JsonPropertyName("access_points")]
    public IReadOnlyList<ArubaAccessPoint> Items { get; init; } = [];

    [JsonPropertyName("access_point_count")]
    public required int TotalCount { get; init; }
}
