using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// Represents the antenna radio unit of an access point
    /// </summary>
    public sealed record ArubaRadio
    {
        /// <summary>
        /// The bssid identifier of this radio antenna
        /// Example:
        /// "bssids":[
        ///     "macaddr":"2c:fa:a2:75:9a:5b"    //*The is the BssId of this radio antenna
        ///     "essid":"MiFi-8111",
        ///     "hidden":false,
        ///     }
        /// </summary>
        [JsonPropertyName("bssids")]
        public List<ArubaBssId> BssIds { get; init; } = [];

        /// <summary>
        /// The index of the radio antenna unit of an access point
        /// Example:
        /// "radios": [
        ///     {
        ///          band": "5GHz",
        ///          "bssids": [...],
        ///          "index": 0,          //* The index of the antenna
        ///          "macaddr": "2c:fa:a2:75:9a:5b",
        ///          "mode": "access",
        ///          "type": "802.11ac",
        ///        }
        /// ]
        /// </summary>
        [JsonPropertyName("index")]
        public required int Index { get; init; }

        /// <summary>
        /// The bssid identifier of this radio antenna
        /// Example:
        /// "radios": [
        ///     {
        ///          band": "5GHz",
        ///          "bssids": [...],
        ///          "index": 0,         
        ///          "macaddr": "2c:fa:a2:75:9a:5b",  //*The is the BssId of this radio antenna
        ///          "mode": "access",
        ///          "type": "802.11ac",
        ///        }
        /// ]
        /// </summary>
        [JsonPropertyName("macaddr")]
        public required string BssId { get; init; }
    }
}
