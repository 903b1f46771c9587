using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Asks whether a device is being hunted.
/// </summary>
public record DeviceHuntStatusRequest : FindDeviceBaseMessage
{
    [JsonPropertyName("hdId")]
    public string HuntDeviceId { get; set; }
}

public record DeviceHuntStatusResponse : DeviceHuntStatusRequest
{
    /// <summary>
    /// The hunt session the device is in, 0 when none; always written.
    /// </summary>
    [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
    [JsonPropertyName("isHunted")]
    public int IsHunted { get; set; }
}
