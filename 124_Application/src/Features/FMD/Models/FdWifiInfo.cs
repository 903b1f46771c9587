/*
 * Immutable record of network details serialized to JSON under the keys shown. String fields
 * default to empty rather than null, so a missing key reads as empty text and SignalStrength reads
 * as 0.
 */
using System.Text.Json.Serialization;

namespace Application.Features.FMD.Models;

public record FdWifiInfo
{
    [JsonPropertyName("ssid")]
    public string Ssid{ get; init; } = string.Empty;
    [JsonPropertyName("bssid")]
    public string Bssid{ get; init; } = string.Empty;
    [JsonPropertyName("sig")]
    public int SignalStrength{ get; init; }
    [JsonPropertyName("mac")]
    public string Mac{ get; init; } = string.Empty;
    [JsonPropertyName("internalIp")]
    public string InternalIp{ get; init; } = string.Empty;
    [JsonPropertyName("publicIp")]
    public string PublicIp{ get; init; } = string.Empty;
}
