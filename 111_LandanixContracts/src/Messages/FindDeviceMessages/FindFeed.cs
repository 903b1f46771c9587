using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Tells a device how it is tracked.
/// </summary>
public record FindFeed : FindDeviceBaseMessage
{
    [JsonPropertyName("track")]
    public string TrackType { get; set; } = string.Empty;
}
