/*
 * Response message whose only added field is the array of group items, null until assigned.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    internal record DeviceGroupResponse : FindDeviceBaseMessage
    {
        [JsonPropertyName("grpItems")]
        public DeviceGroupItem[]? GroupItems { get; set; } = null;
    }
}
