using System.Text.Json;
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages;

/// <summary>
/// The hunted device's information as the database gives it (JSON); null when there is none.
/// </summary>
public class FindDeviceInfo
{
    [JsonPropertyName("dev")]
    public DeviceData DeviceData { get; set; }

    public static FindDeviceInfo FromJson(string json)
        => string.IsNullOrWhiteSpace(json) ? null : JsonSerializer.Deserialize<FindDeviceInfo>(json);
}
