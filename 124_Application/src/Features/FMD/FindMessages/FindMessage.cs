using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

/// <summary>
///     Find Message消息结构
/// </summary>
public abstract record FindMessage
{
    /// <summary>
    ///     消息类型("FindStart", "FindHuntStart", "FindHuntMsg"的一个)
    /// </summary>
    [JsonPropertyName("typ")]
    public string Type { get; set; } = null!;

    /// <summary>
    ///     模式("req"=客户端请求, "resp"=服务端请求)
    /// </summary>
    [JsonPropertyName("mode")]
    public string Mode { get; set; } = "req";

    /// <summary>
    ///     状态（ok/error/...）
    /// </summary>
    [JsonPropertyName("status")]
    public string Status { get; set; } = "ok";

    /// <summary>
    ///     会话ID
    /// </summary>
    [JsonPropertyName("sId")]
    public int SessionId { get; set; }

    /// <summary>
    ///     state ('live', 'refresh')
    /// </summary>
    [JsonPropertyName("state")]
    public string State { get; set; } = "live";
}
