/*
 * Builds the FindFeed message that reports one device snapshot: tracking mode, location, home
 * status, MAC, and the battery, Wi-Fi and cellular readings, which are held as plain objects so
 * that any shape serializes.
 */
using System;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

public record FindFeedMsg : FindMessage
{
    [JsonPropertyName("dId")]
    public required string DeviceId { get; init; }

    [JsonPropertyName("track")]
    public required string TrackingMode { get; init; }

    /// <summary>
    /// Unless an initializer supplies it, the timestamp is the current UTC time in Unix seconds at
    /// the moment of construction.
    /// </summary>
    [JsonPropertyName("t")]
    public long Timestamp { get; init; } = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

    [JsonPropertyName("cIdLst")]
    public required List<string> CidList { get; init; }

    [JsonPropertyName("loc")]
    public required string Location { get; init; }

    [JsonPropertyName("isHome")]
    public required int IsHome { get; init; }

    [JsonPropertyName("mac")]
    public required string Mac { get; init; }

    [JsonPropertyName("batt")]
    public required object Battery { get; init; }

    [JsonPropertyName("wifi")]
    public required object Wifi { get; init; }

    [JsonPropertyName("cell")]
    public required object Cell { get; init; }

    /// <summary>
    /// Sets the inherited Type, Status and State so that each instance is labelled as a live, ok
    /// FindFeed message.
    /// </summary>
    public FindFeedMsg()
    {
        Type = "FindFeed";
        Status = "ok";
        State = "live";
    }
}
