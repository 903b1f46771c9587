using System.Text.Json.Serialization;


namespace Landanix.Contracts.Messages.FindDeviceMessages
{
/// <summary>
/// Device setting related message classes
/// </summary>
/// <seealso cref="FindDeviceBaseMessage" />
public record SnoozeDeviceRequest : FindDeviceBaseMessage
{
    /// <summary>
    /// Device ID's to which these settings should be applied.
    /// </summary>
    [JsonPropertyName("devLst")]
    public string[] DeviceList { get; set; } = new string[0];

    /// <summary>
    /// If null,1 in milliseconds from UTC Epoch
    /// 1..400000000000 resume later, up to year 14290, NOT RECOMMENDED, requires full reregister to factory reset
    /// 400000000001..500000000000 resume immediately
    /// 500000000001..600000000000 pause indefinitely until resume
    /// </summary>
    [JsonPropertyName("endTime")]
    public long? EndTime { get; set; }

    /// <summary>
    /// Snooze reason code., 0 if the device will be managed otherwise.
    /// </summary>
    [JsonPropertyName("reason")]
    public int Reason { get; set; }

    // 0 - Snoozed permanently, device has been factory reset, NOT SUPPORTED
    // 1 - iOS device in lost mode

    /// <summary>
    /// Messaged displayed to user
    /// </summary>
    [JsonPropertyName("msg")]
    public string Message { get; set; } = string.Empty;
}
}
