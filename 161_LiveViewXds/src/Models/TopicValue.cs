/*
 * One topic value, written as t for the time offset and v for the value.
 */
using System.Text.Json.Serialization;

namespace LiveView.Xds.Models;

internal sealed class TopicValue
{
    [JsonPropertyName("t")]
    public int TimeOffset { get; set; }

    [JsonPropertyName("v")]
    public object Value { get; set; }
}
