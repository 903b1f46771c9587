/*
 * A minimal tower entry: an id, an optional connected flag and a latLng position.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal struct TowerInfo
{
    [JsonPropertyName("twrId")]
    public int TowerId { get; set; }

    [JsonPropertyName("connected")]
    public bool? Connected { get; set; }

    [JsonPropertyName("latLng")]
    public LatLng LatLng { get; set; }
}
