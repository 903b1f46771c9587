/*
 * Device details with a group reference added, defaulting to an empty string rather than null.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public class ExtendedDeviceInfo: BasicDeviceInfo
    {
        [JsonPropertyName("grpRef")]
        public string GroupRef { get; set; } = string.Empty;
    }
}
