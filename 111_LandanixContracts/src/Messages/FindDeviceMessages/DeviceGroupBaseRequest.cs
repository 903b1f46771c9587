using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// Request about the device groups a device may see; also used as is for the custom attributes
/// request.
/// </summary>
public record DeviceGroupBaseRequest : FindDeviceBaseMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
}

/// <summary>
/// One device group of a <see cref="DeviceGroupResponse"/>.
/// </summary>
public class DeviceGroupItem
{
    [JsonPropertyName("referenceId")]
    public string ReferenceId { get; set; }

    [JsonPropertyName("parentId")]
    public string ParentId { get; set; }

    [JsonPropertyName("path")]
    public string Path { get; set; }

    [JsonPropertyName("name")]
    public string Name { get; set; }

    [JsonPropertyName("hasGroupAccess")]
    public int HasGroupAccess { get; set; }

    [JsonPropertyName("chCnt")]
    public int ChildrenCount { get; set; }
}
