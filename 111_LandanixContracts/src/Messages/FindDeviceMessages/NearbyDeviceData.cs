/*
 * Describes one nearby device under short JSON keys. The identifier, name and group strings start
 * as empty strings. Location, distance and time are nullable and stay null unless they are set or
 * present in the JSON.
 */
using System.Text.Json.Serialization;

namespace Landanix.Contracts.Messages.FindDeviceMessages
{
    public record NearbyDeviceData
    {
        [JsonPropertyName("dId")] 
        public string DeviceId { get; set; } = "";

        [JsonPropertyName("nm")]
        public string Name { get; set; } = "";

        [JsonPropertyName("loc")]
        public string? LastLocation { get; set; }
       
        [JsonPropertyName("grp")]
        public string DeviceGroup { get; set; } = "";
     
        [JsonPropertyName("grpRef")]
        public string GroupReferenceId { get; set; } = "";
     
        [JsonPropertyName("dist")]
        public float? Distance { get; set; }
      
        [JsonPropertyName("t")]
        public int? Time { get; set; }
    }
}
