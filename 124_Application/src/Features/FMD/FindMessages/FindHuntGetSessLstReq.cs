using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

// ReSharper disable StringLiteralTypo

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     查找狩猎操作会话列表
/// </summary>
public record FindHuntGetSessLstReq : FindMessage
{
    /// <summary>
    ///     设备ID(IoT ID)
    /// </summary>
    [JsonPropertyName("dId")]
    public required string DeviceId { get; set; }

    /// <summary>
    ///     配置ID（可选）
    /// </summary>
    [JsonPropertyName("configId")]
    public string ConfigId { get; set; } = string.Empty;
}
