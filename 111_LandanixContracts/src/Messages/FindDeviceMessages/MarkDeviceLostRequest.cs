/*
 * Request carrying a list of device ids, an integer lost flag and a message; the list and the
 * message start empty rather than null.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public record MarkDeviceLostRequest : FindDeviceBaseMessage
    {
        [JsonPropertyName("devLst")] 
        public string[] DeviceList { get; set; } = [];

        [JsonPropertyName("isLost")]
        public int IsLost { get; set; }

        [JsonPropertyName("message")] 
        public string Message { get; set; } = string.Empty;
    }
}
