/*
 * A cell tower record like TowerData, except that its coordinates sit in a nested LatLng and its
 * carrier and country have shorter JSON names.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal sealed class TowerDetails
{
    [JsonPropertyName("twrId")]
    public int TowerId { get; set; }

    [JsonPropertyName("mcc")]
    public int CountryCode { get; set; }

    [JsonPropertyName("mnc")]
    public int NetworkCode { get; set; }

    [JsonPropertyName("lac")]
    public int AreaCode { get; set; }

    [JsonPropertyName("radio")]
    public string RadioType { get; set; }

    [JsonPropertyName("cellId")]
    public long CellTowerId { get; set; }

    [JsonPropertyName("connected")]
    public bool Connected { get; set; }

    /// <summary>
    /// This property has no JsonPropertyName, so its JSON name follows the serializer options in
    /// use; the nested object uses lat and lng.
    /// </summary>
    public LatLng LatLng { get; set; }

    [JsonPropertyName("range")]
    public int Range { get; set; }

    [JsonPropertyName("carrier")]
    public string Carrier { get; set; }

    [JsonPropertyName("country")]
    public string Country { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; }
}
