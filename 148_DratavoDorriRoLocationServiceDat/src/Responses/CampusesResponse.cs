using System.Collections.Generic;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// List of campuses. The JSON key "campus" is singular here, unlike the plural property. A
    /// missing list gives an empty Items, but "campus_count" is required.
    /// </summary>
    [PublicAPI]
    public sealed record CampusesResponse : IArubaResponse<ArubaCampus>
    {
        /// <summary>
        /// Collection of Aruba Campuses
        /// </summary>
        [JsonPropertyName("campus")]
        public IReadOnlyList<ArubaCampus> Items { get; init; } = [];

        /// <summary>
        /// Total count of campus
        /// </summary>
        [JsonPropertyName("campus_count")]
        public required int TotalCount { get; init; }
    }
}
