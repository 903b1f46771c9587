using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

// ReSharper disable StringLiteralTypo

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     开始查找结构
/// </summary>
public record FindStart : FindMessage
{
    /// <summary>
    ///     走失设备数量
    /// </summary>
    [JsonPropertyName("hdCnt")]
    public required int LostDeviceCount { get; set; }

    /// <summary>
    ///     追踪模式：'on' / 'off'
    /// </summary>
    [JsonPropertyName("track")]
    public required string TrackMode { get; set; }

    /// <summary>
    ///     Home围栏位置
    /// </summary>
    [JsonPropertyName("homeLoc")]
    public HomeLocation? HomeLocation { get; set; }
}

/// <summary>
///     Home位置坐标
/// </summary>
public record HomeLocation
{
    /// <summary>
    ///     位置类型
    /// </summary>
    [JsonPropertyName("type")]
    public string LocationType { get; set; } = string.Empty;

    /// <summary>
    ///     四维围栏坐标数组
    /// </summary>
    [JsonPropertyName("coordinates")]
    public double[][][][] GeoLocation { get; set; } = null!;
}
