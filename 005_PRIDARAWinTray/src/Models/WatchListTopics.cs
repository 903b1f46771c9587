/*
 * Holds one entry of a watchlist_notify message's `data` array: a topic id and an optional
 * violation time.
 */
using System;
using System.Text.Json.Serialization;

namespace PRIDARA.WinTray.Models;

public record WatchListTopics
{
    [JsonPropertyName("tId")]
    public int TopicId { get; init; }

    [JsonPropertyName("violationTime")]
    public DateTimeOffset? ViolationTime { get; init; }
}
