/*
 * Requested stream settings, serialized to JSON with abbreviated keys. Resolution is required,
 * while fullscreen, quality and frame rate fall back to false and zero when omitted.
 */
using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

public sealed record StreamParameters
{
    [JsonPropertyName("fs")]
    public bool IsFullscreen { get; set; }

    [JsonPropertyName("res")]
    public required VideoResolution Resolution { get; set; }

    [JsonPropertyName("q")]
    public int Quality { get; set; }

    [JsonPropertyName("fr")]
    public int FrameRate { get; set; }
}
