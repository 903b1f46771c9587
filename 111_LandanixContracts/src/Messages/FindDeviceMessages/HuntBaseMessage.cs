/*
 * Abstract base that gives derived hunt message records two string identifiers, serialized under
 * the keys dId and hdId.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public abstract record HuntBaseMessage : FindDeviceBaseMessage
    {
        [JsonPropertyName("dId")]
        public string DeviceId { get; set; }

        [JsonPropertyName("hdId")]
        public string HuntDeviceId { get; set; }

    }

}
