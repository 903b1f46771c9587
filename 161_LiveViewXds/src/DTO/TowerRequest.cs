/*
 * Describes one cell tower for JSON exchange, and maps each property to a short wire name such as
 * mcc, mnc, lac or cellId. The cell identifier is a 64-bit long, while the other codes are int.
 */
using System.Text.Json.Serialization;

namespace LiveView.Xds.DTO;

public sealed class TowerRequest
{
    [JsonPropertyName("cellId")]
    public long CellTowerId { get; set; }

    [JsonPropertyName("mcc")]
    public int CountryCode { get; set; }

    [JsonPropertyName("mnc")]
    public int NetworkCode { get; set; }

    [JsonPropertyName("lac")]
    public int AreaCode { get; set; }

    [JsonPropertyName("radio")]
    public string RadioType { get; set; }

    [JsonPropertyName("connected")]
    public bool Connected { get; set; }
}
