using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Resumes the devices a <see cref="SnoozeDeviceRequest"/> paused; also the response.
/// </summary>
public record UnsnoozeDeviceRequest : FindDeviceBaseMessage
{
    [JsonPropertyName("devLst")]
    public string[] DeviceList { get; set; } = new string[0];
}
