/*
 * A saved live-view session as carried in JSON: its id, name, timestamp, view name and an optional
 * window size, all under short property names.
 */
using System;
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Service.Insight.LiveView.Xds.Models;

internal struct SaveSessionDetail
{
    [JsonPropertyName("savId")]
    public int SessionId { get; set; }

    [JsonPropertyName("sName")]
    public string SessionName { get; set; }

    [JsonPropertyName("time")]
    public DateTime Timestamp { get; set; }

    [JsonPropertyName("vName")]
    public string View { get; set; }

    [JsonPropertyName("wSiz")]
    public int? WindowSize { get; set; }
}
