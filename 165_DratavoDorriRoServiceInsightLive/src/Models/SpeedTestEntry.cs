/*
 * A speed test result serialized with short JSON names: an optional count and size, a type, a
 * destination and error text.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal class SpeedTestEntry
{
    [JsonPropertyName("cnt")]
    public int? Count { get; set; }

    [JsonPropertyName("siz")]
    public long? Size { get; set; }

    [JsonPropertyName("typ")]
    public string Type { get; set; } = "";

    [JsonPropertyName("dst")]
    public string Destination { get; set; }

    [JsonPropertyName("err")]
    public string Error { get; set; }
}
