using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

/// <summary>
/// Base reply. Every object initializer must set the required members, even though defaults are
/// given.
/// </summary>
public record TrkStartResp : FindMessage
{
    [JsonPropertyName("dId")] public required string DeviceId { get; set; } = string.Empty;

    [JsonPropertyName("hdId")] public required string HuntingDeviceId { get; set; } = string.Empty;

    [JsonPropertyName("cmd")] public required int Command { get; set; }
}
