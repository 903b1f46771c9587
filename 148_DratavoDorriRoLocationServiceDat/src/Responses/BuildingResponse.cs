using System.Collections.Generic;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// Building with its floors. Building and "floor_count" are required. A response lacking either
    /// one fails to deserialize, while absent "floors" only leaves Items empty.
    /// </summary>
    [PublicAPI]
    public sealed record BuildingResponse : IArubaResponse<ArubaFloor>
    {
        /// <summary>
        /// The Aruba Building
        /// </summary>
        [JsonPropertyName("building")]
        public required ArubaBuilding Building { get; init; }

        /// <summary>
        /// List of Aruba Floors
        /// </summary>
        [JsonPropertyName("floors")]
        public IReadOnlyList<ArubaFloor> Items { get; init; } = [];

        /// <summary>
        /// Count of Aruba Floors
        /// </summary>
        [JsonPropertyName("floor_count")]
        public required int TotalCount { get; init; }
    }
}
