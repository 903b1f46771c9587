using System.Collections.Generic;
using System.Text.Json.Serialization;
using JetBrains.Annotations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// Client locations on one floor. Unlike the other responses, Items has no empty default and is
    /// required, so JSON lacking "locations" fails to deserialize.
    /// </summary>
    [PublicAPI]
    public sealed record ClientsLocationByFloorResponse : IArubaResponse<ArubaDevice>
    {
        /// <summary>
        /// List of Aruba Devices
        /// </summary>
        [JsonPropertyName("locations")]
        public required IReadOnlyList<ArubaDevice> Items { get; init; }

        /// <summary>
        /// Total count of Aruba Devices
        /// </summary>
        [JsonPropertyName("location_count")]
        public required int TotalCount { get; init; }
    }
}
