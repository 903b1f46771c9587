using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

// ReSharper disable StringLiteralTypo

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     查找狩猎状态消息
/// </summary>
public record FindHuntMsg : FindMessage
{
    /// <summary>
    ///     设备ID(IoT ID)
    /// </summary>
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; } = string.Empty;

    /// <summary>
    ///     狩猎设备ID(IoT ID)
    /// </summary>
    [JsonPropertyName("hdId")]
    public string HuntingDeviceId { get; set; } = string.Empty;

    /// <summary>
    ///     进度消息
    /// </summary>
    [JsonPropertyName("msg")]
    public string Message { get; set; } = string.Empty;
}
