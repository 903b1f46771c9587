/*
 * Describes a device profile for Newtonsoft.Json, whose JsonProperty names map camel-case fields
 * onto these properties. The filter member and both config members are typed object, so their JSON
 * arrives as an untyped token tree.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public record FindDeviceProfileModel
    {
        [JsonProperty("profileTypeId")]
        public int ProfileTypeId { get; set; }

        /// <summary>
        /// The JSON field is profileId, so FideDeviceId is both read from and written as profileId.
        /// </summary>
        [JsonProperty("profileId")]
        public int FideDeviceId { get; set; }

        [JsonProperty("profileName")]
        public string Name { get; set; }

        [JsonProperty("mcConnectionId")]
        public int MCId { get; set; }

        [JsonProperty("osId")]
        public int OSId { get; set; }

        [JsonProperty("filter")]
        public object filter { get; set; }

        [JsonProperty("profileConfig")]
        public object ProfileConfig { get; set; }

        [JsonProperty("agentConfig")]
        public object AgentConfig { get; set; }
    }
}
