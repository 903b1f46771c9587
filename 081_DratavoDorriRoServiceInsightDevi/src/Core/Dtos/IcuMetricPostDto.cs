/*
 * Posted metric setting made of a name, an enabled flag and a value.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class IcuMetricPostDto
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        /// <summary>
        /// Maps to the JSON key thresholdValue and is kept as a string, not a number.
        /// </summary>
        [JsonProperty("thresholdValue")]
        public string MetricValue { get; set; }

        [JsonProperty("enabled")]
        public bool IsEnabled { get; set; }
    }
}
