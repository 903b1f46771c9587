/*
 * Serializable device entry that pairs an id and a name, written as dId and dName, with the
 * device's TopicItem list under tLst.
 */
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal struct DeviceInfo
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("dName")]
    public string DeviceName { get; set; }

    [JsonPropertyName("tLst")]
    public IEnumerable<TopicItem> TopicList { get; set; }
}
