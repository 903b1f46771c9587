using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     查找设备信息
/// </summary>
public record FindDeviceInfo
{
    /// <summary>
    ///     设备ID(IoT ID)
    /// </summary>
    [JsonPropertyName("dId")]
    public required string DeviceId { get; set; }

    /// <summary>
    ///     设备名称(IoT name)
    /// </summary>
    [JsonPropertyName("nm")]
    public required string DeviceName { get; set; }

    /// <summary>
    ///     组名
    /// </summary>
    [JsonPropertyName("grp")]
    public required string Group { get; set; }

    /// <summary>
    ///     最后位置
    /// </summary>
    [JsonPropertyName("loc")]
    public string LastLocation { get; set; } = string.Empty;

    /// <summary>
    ///     时间戳
    /// </summary>
    [JsonPropertyName("t")]
    public double TimeStamp { get; set; }

    /// <summary>
    ///     距离（可选）
    /// </summary>
    [JsonPropertyName("dist")]
    public double? Distance { get; set; }
}
