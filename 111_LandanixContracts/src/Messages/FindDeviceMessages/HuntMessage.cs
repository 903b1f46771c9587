/*
 * Hunt message record that adds a free-text string serialized under the msg key.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public record HuntMessage : HuntBaseMessage
    {
        [JsonPropertyName("msg")]
        public string Message { get; set; }
    }
}
