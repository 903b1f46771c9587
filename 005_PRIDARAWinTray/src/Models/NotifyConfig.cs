/*
 * Defines the `data` object of a notify_user message: which alert to show, how to show it and
 * whether to flash. With default options, enum fields arrive as numbers, so "msg":0 means
 * DEVICE_AT_RISK.
 */
using System.Text.Json.Serialization;

namespace PRIDARA.WinTray.Models;

public enum FdNotifyMsgType
{
    DEVICE_AT_RISK,
    DEVICE_AT_LOST,
    BATTERY_LOW,
    OUT_OF_HOME
}

public enum FdNotifyType
{
    NONE,
    TOAST,
    BANNER
}

public record NotifyConfig
{
    [JsonPropertyName("msg")]
    public FdNotifyMsgType MessageType { get; init; }

    /// <summary>
    /// This stays an int and is cast later, so a bad value reaches the handler's error branch
    /// instead of failing deserialization.
    /// </summary>
    [JsonPropertyName("type")]
    public int NotifyType { get; set; }

    [JsonPropertyName("alarm")]
    public bool Alarm { get; set; } = false;

    [JsonPropertyName("flash")]
    public bool Flash { get; set; } = false;
}
