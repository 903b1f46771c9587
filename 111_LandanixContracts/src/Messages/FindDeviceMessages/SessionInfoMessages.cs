/*
 * JSON contracts that describe a find-device session and its message log. SessionInfoResponse
 * repeats SessionData's three properties under the same JSON names, and both hold SessionLog
 * entries. SessionInfo records the session's two BasicDeviceInfo participants.
 */
using System.Text.Json.Serialization;


namespace Landanix.Contracts.Messages.FindDeviceMessages
{
public class SessionData
{
    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    [JsonPropertyName("hdId")]
    public string? HuntDeviceId { get; set; }

    [JsonPropertyName("msgLst")]
    public SessionLog[]? Messages { get; set; }
}

public class SessionInfo
{
    /// <summary>
    /// JsonIgnoreCondition.Never keeps sId in the output even when it is 0, overriding any
    /// serializer-wide setting that ignores default values.
    /// </summary>
    [JsonPropertyName("sId")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int SessionId { get; set; }

    [JsonPropertyName("missDev")]
    public BasicDeviceInfo? MessingDevice { get; set; }

    [JsonPropertyName("huntDev")]
    public BasicDeviceInfo? HunterDevice { get; set; }

    [JsonPropertyName("t")]
    public int StartTime { get; set; }

    /// <summary>
    /// Also written even at 0, unlike StartTime, which follows the serializer's default-ignore
    /// setting.
    /// </summary>
    [JsonPropertyName("lock")]
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    public int Locked { get; set; }
}

/// <seealso cref="FindDeviceBaseMessage" />
public record SessionInfoResponse : FindDeviceBaseMessage
{
    [JsonPropertyName("dId")]
    public string? DeviceId { get; set; }

    [JsonPropertyName("hdId")]
    public string? HuntDeviceId { get; set; }

    [JsonPropertyName("msgLst")]
    public SessionLog[]? Messages { get; set; }
}

public class SessionLog
{
    [JsonPropertyName("typ")]
    public string? MessageType { get; set; }

    [JsonPropertyName("source")]
    public string? Source { get; set; }

    [JsonPropertyName("msg")]
    public string? Message { get; set; }

    [JsonPropertyName("t")]
    public int Time { get; set; }
}
}
