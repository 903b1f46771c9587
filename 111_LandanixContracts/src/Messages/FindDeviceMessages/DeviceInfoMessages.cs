using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Asks for the information or the sessions of a device.
/// </summary>
public record DeviceInfoRequest : FindDeviceBaseMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }

    [JsonPropertyName("configId")]
    public string ConfigId { get; set; }
}

public record DeviceInfoResponse : DeviceInfoRequest
{
}

/// <summary>
/// Searches the devices whose names match the text.
/// </summary>
public record DeviceSearchRequest : DeviceInfoRequest
{
    [JsonPropertyName("search")]
    public string SearchText { get; set; }
}
