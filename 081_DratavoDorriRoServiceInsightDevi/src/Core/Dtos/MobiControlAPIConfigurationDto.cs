/*
 * Connection settings for a device-management API: base URL, user name and password, client id and
 * secret, and a data source id, all plain strings serialized under their camel-case keys.
 */
using Newtonsoft.Json;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Core.Dtos
{
    public class MobiControlAPIConfigurationDto
    {
        [JsonProperty("baseUrl")]
        public string BaseUrl { get; set; }

        [JsonProperty("mcUserName")]
        public string McUserName { get; set; }

        [JsonProperty("mcPassword")]
        public string McPassword { get; set; }

        [JsonProperty("mcClientId")]
        public string McClientId { get; set; }

        [JsonProperty("mcClientSecret")]
        public string McClientSecret { get; set; }

        [JsonProperty("dataSourceId")]
        public string DataSourceId { get; set; }
    }
}
