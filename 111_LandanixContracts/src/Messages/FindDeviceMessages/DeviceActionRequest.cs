/*
 * Device action request adding an action config and an auto-off value to HuntBaseMessage; both are
 * always written, even when 0.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    record DeviceActionRequest : HuntBaseMessage
    {
        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("actionConfig")]
        public int ActionConfig { get; set; }

        [JsonIgnore(Condition = JsonIgnoreCondition.Never)]
        [JsonPropertyName("autoOff")]
        public int AutoOff { get; set; }
    }
}
