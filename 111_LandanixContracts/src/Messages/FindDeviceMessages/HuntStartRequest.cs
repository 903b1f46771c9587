/*
 * Hunt start message carrying the hunted device's NearbyDeviceData under hDev, plus an error code
 * that stays null when absent.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public record HuntStartRequest : HuntMessage
    {
        [JsonPropertyName("hDev")]
        public NearbyDeviceData HuntDeviceData { get; set; }

        [JsonPropertyName("err")]
        public int? ErrorCode { get; set; }
    }
}
