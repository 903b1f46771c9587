/*
 * The values reported for one topic, identified by its id, with the value list under the JSON name
 * vLst.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal struct TopicItem
{
    [JsonPropertyName("tId")]
    public int TopicId { get; set; }

    [JsonPropertyName("vLst")]
    public IEnumerable<TopicValue> Values { get; set; }
}
