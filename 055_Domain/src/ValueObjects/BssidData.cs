/*
 * Access-point scan entry read from JSON with lowercase keys. Its bssid stays an unvalidated
 * string.
 */
using System.Text.Json.Serialization;

namespace Domain.ValueObjects;

public record BssidData
{    
    [JsonPropertyName("bssid")]
    public string Bssid { get; set; } = string.Empty;
    [JsonPropertyName("connected")]
    public int Connected { get; set; }
    [JsonPropertyName("level")]
    public int Level { get; set; }
}
