/*
 * Carries a utilization profile for Newtonsoft.Json, reading profileId and profileName into
 * UtilizationId and UtilizationName. Unlike ProfileModel, isEnabled is an int here, and filter and
 * profileConfig stay untyped JSON.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public record UtilizationProfileModel
    {
        [JsonProperty("profileId")]
        public int? UtilizationId { get; set; }

        [JsonProperty("profileName")]
        public string UtilizationName { get; set; }

        [JsonProperty("mcConnectionId")]
        public int? MCId { get; set; }

        [JsonProperty("isEnabled")]
        public int? Enabled { get; set; }

        [JsonProperty("osId")]
        public int? OSId { get; set; }

        [JsonProperty("filter")]
        public object filter { get; set; }

        [JsonProperty("profileConfig")]
        public object ProfileConfig { get; set; }
    }
}
