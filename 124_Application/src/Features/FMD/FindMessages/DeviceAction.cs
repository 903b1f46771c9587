/*
 * Defines a find message that names a device and a hunting device, with an action setting and an
 * auto-off duration; System.Text.Json writes each property under the short name in its attribute.
 */
using System.Diagnostics.CodeAnalysis;
using System.Text.Json.Serialization;

namespace Application.Features.FMD.FindMessages;

public record DeviceAction : FindMessage
{
    [JsonPropertyName("dId")]
    public string DeviceId { get; set; }
    [JsonPropertyName("hdId")]
    public string HuntingDeviceId { get; set; }
    [JsonPropertyName("actionConfig")]
    public int ActionConfig { get; set; }
    [JsonPropertyName("autoOff")]
    public int AutoOffDuration { get; set; }

    public DeviceAction()
    {
        DeviceId = string.Empty;
        HuntingDeviceId = string.Empty;
        ActionConfig = 1000;
        AutoOffDuration = 60;
    }
}
