/*
 * A cell tower record for JSON exchange: network identifiers, radio type, cell id, connection
 * flag, flat lat/lon coordinates, range, carrier and country names, and source.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

public sealed class TowerData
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

    [JsonPropertyName("lat")]
    public double Latitude { get; set; }

    [JsonPropertyName("lon")]
    public double Longitude { get; set; }

    [JsonPropertyName("range")]
    public int Range { get; set; }

    /// <summary>
    /// Carrier and country use the JSON names carrierName and countryName here, unlike carrier and
    /// country in TowerDetails, so neither type reads these fields from the other's JSON.
    /// </summary>
    [JsonPropertyName("carrierName")]
    public string Carrier { get; set; }

    [JsonPropertyName("countryName")]
    public string Country { get; set; }

    [JsonPropertyName("source")]
    public string Source { get; set; }
}
