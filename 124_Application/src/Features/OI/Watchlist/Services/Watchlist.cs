using System.Text.Json.Serialization;

namespace Application.Features.OI.Watchlist.Services;

/// <summary>
/// Utility methods for working with <see cref="WatchlistKind"/> values.
/// </summary>
public static class WatchlistKindUtil
{
    /// <summary>
    /// Returns the watchlist kind corresponding to the specified topic ID.
    /// </summary>
    /// <param name="topicId">The watchlist kind topic ID.</param>
    /// <returns>The matching <see cref="WatchlistKind"/>.</returns>
    public static WatchlistKind GetWatchlistKind(int topicId)
    {
        // Ids up to and including 5000 are cast straight to the enum, so an id with no named
        // member still yields that raw value; ids above 5000 all map to SHARED_TOPIC.
        if (topicId <= 5000)
        {
            return (WatchlistKind)topicId;
        }

        return WatchlistKind.SHARED_TOPIC;
    }
}

/// <summary>
/// Payload sent over the device mux comm link with watchlist evaluation results.
/// </summary>
public record WatchlistMsg
{
    /// <summary>
    /// Key of the MobiControl device that reported the watchlist evaluation.
    /// The data recipient must use it to associate the watchlist evaluation with the correct device.
    /// </summary>
    [JsonPropertyName("dId")]
    public required string DeviceId { get; init; } = string.Empty;

    /// <summary>
    /// Timestamp recorded when the watchlist evaluation occurred.
    /// </summary>
    [JsonPropertyName("Time")]
    public long EvaluationTime { get; init; }

    /// <summary>
    /// Batched watchlist evaluation results.
    /// </summary>
    [JsonPropertyName("wLst")]
    public List<WatchListResult> WatchListResults { get; init; } = [];
}
