/*
 * Result shapes for a watchlist evaluation, serialized with short JSON names: a watchlist id with
 * its topic list, where each topic carries an entry flag and an optional violation time.
 */
using System.Text.Json.Serialization;

namespace Application.Features.OI.Watchlist.Services;

public record WatchListResult
{
    [JsonPropertyName("wId")]
    public int Id { get; init; }

    [JsonPropertyName("tLst")]
    public List<WatchListTopic> TopicOuts { get; set; } = [];
}

public record WatchListTopic
{
    [JsonPropertyName("tId")]
    public int TopicId { get; init; }

    [JsonPropertyName("entry")]
    public bool Entry { get; init; }

    [JsonPropertyName("violationTime")]
    public DateTimeOffset? ViolationTime { get; init; }
}
