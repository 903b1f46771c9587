using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Reply to a <see cref="TrackStartRequest"/>: the device information, or the hunting device's
/// location.
/// </summary>
public record TrackStartResponse : TrackStartRequest
{
    [JsonPropertyName("dev")]
    public DeviceData DeviceData { get; set; }

    [JsonPropertyName("mapCred")]
    public MapCredentials MapCredentials { get; set; }

    [JsonPropertyName("hloc")]
    public string HuntDeviceLocation { get; set; } = string.Empty;

    [JsonPropertyName("hflId")]
    public string HuntDeviceFloorId { get; set; } = string.Empty;

    [JsonPropertyName("hlocImgId")]
    public string HuntDeviceFloorImageId { get; set; } = string.Empty;
}
