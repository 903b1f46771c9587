using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

// ReSharper disable StringLiteralTypo

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     开始查找结构
/// </summary>
public record FindHuntStart : FindMessage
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
    ///     狩猎设备
    /// </summary>
    [JsonPropertyName("hDev")]
    public FindDeviceInfo HuntingDevice { get; set; } = null!;

    /// <summary>
    ///     状态消息
    /// </summary>
    [JsonPropertyName("msg")]
    public string Message { get; set; } = string.Empty;

    /// <summary>
    ///     错误码(0=none)
    /// </summary>
    [JsonPropertyName("err")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingDefault)]
    public int Error { get; set; }

    /// <summary>
    /// Sets the discriminator and request mode on construction, so a new hunt-start message
    /// serializes as a request without the caller filling either base field; Status and State keep
    /// the base defaults "ok" and "live".
    /// </summary>
    public FindHuntStart()
    {
        Type = "FindHuntStart";
        // Repeats the base default so the mode stays "req" even if the base initializer changes.
        Mode = "req";
    }
}
