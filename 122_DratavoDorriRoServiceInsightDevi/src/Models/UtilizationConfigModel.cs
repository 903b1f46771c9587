/*
 * Holds a device type attribute, its value and a store name, which Newtonsoft.Json reads from
 * deviceTypeAttribute, deviceTypeValue and storeName.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Models
{
    public record UtilizationConfigModel
    {
        [JsonProperty("deviceTypeAttribute")]
        public string TypeAttr { get; set; }

        [JsonProperty("deviceTypeValue")]
        public string TypeValue { get; set; }

        [JsonProperty("storeName")]
        public string StoreName { get; set; }
    }
}
