/*
 * Group request listing reference ids; the list defaults to an empty array, not null.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    internal record GroupInfoRequest : DeviceGroupBaseRequest
    {
        [JsonPropertyName("refIds")]
        public string[]? RefIds { get; set; } = new string[0];
    }
}
