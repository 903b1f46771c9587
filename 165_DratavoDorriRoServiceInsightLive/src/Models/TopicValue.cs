/*
 * One topic value, given as a time offset and an untyped value, named t and v in JSON.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal sealed class TopicValue
{
    [JsonPropertyName("t")]
    public int TimeOffset { get; set; }

    [JsonPropertyName("v")]
    public object Value { get; set; }
}
