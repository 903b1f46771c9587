using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// One device of a <see cref="GetDeviceResponse"/>.
/// </summary>
public class DeviceHuntInfo
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("dName")]
    public string DeviceName { get; set; }

    [JsonPropertyName("isHunted")]
    public int IsHunted { get; set; }
}
