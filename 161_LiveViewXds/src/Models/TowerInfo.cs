/*
 * Minimal tower reference with an id, an optional connected flag and a location.
 */
using System.Text.Json.Serialization;

namespace LiveView.Xds.Models;

internal struct TowerInfo
{
    [JsonPropertyName("twrId")]
    public int TowerId { get; set; }

    [JsonPropertyName("connected")]
    public bool? Connected { get; set; }

    /// <summary>
    /// The converter wraps its own object, so this property serializes as latLng holding an object
    /// with a latLng string.
    /// </summary>
    [JsonPropertyName("latLng")]
    public LatLng LatLng { get; set; }
}
