/*
 * Groups the timed values of one topic and serializes them as tId, with the list of values under
 * vLst.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace LiveView.Xds.Models;

internal struct TopicItem
{
    [JsonPropertyName("tId")]
    public int TopicId { get; set; }

    [JsonPropertyName("vLst")]
    public IEnumerable<TopicValue> Values { get; set; }
}
