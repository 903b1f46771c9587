using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// Page of access points keyed by BSSID. Items stays an empty list when "aps" is absent, but
    /// "count" is required, so JSON lacking it fails to deserialize.
    /// </summary>
    public record BssIdResponse : IArubaResponse<ArubaBssIdAccessPoint>
    {
        /// <summary>
        /// Array of ArubaBssIdAccessPoints
        /// </summary>
        [JsonPropertyName("aps")]
        public IReadOnlyList<ArubaBssIdAccessPoint> Items { get; init; } = [];

        /// <summary>
        /// Total count of entries. (Note: Count is set and delimited by Aruba Api Server)
        /// </summary>
        [JsonPropertyName("count")]
        public required int TotalCount { get; init; }
    }
}
