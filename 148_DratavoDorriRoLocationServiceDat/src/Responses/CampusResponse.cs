using System.Collections.Generic;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// One campus with its buildings. Campus is not required and falls back to a new empty
    /// ArubaCampus. "building_count" is required, so its absence makes deserialization fail.
    /// </summary>
    [PublicAPI]
    public sealed record CampusResponse : IArubaResponse<ArubaBuilding>
    {
        /// <summary>
        /// The Aruba Campus
        /// </summary>
        [JsonPropertyName("campus")]
        public ArubaCampus Campus { get; init; } = new();

        /// <summary>
        /// Collection of Aruba Buildings
        /// </summary>
        [JsonPropertyName("buildings")]
        public IReadOnlyList<ArubaBuilding> Items { get; init; } = [];

        /// <summary>
        /// Total count of campus
        /// </summary>
        [JsonPropertyName("building_count")]
        public required int TotalCount { get; init; }
    }
}
