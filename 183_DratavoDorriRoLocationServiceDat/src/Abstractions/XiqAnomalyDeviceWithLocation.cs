using System.Text.Json.Serialization;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqAnomalyDeviceWithLocation
    {
        private IDictionary<string, object> _additionalProperties;

        [JsonPropertyName("building_id")]
        public long Building_id { get; set; }

        [JsonPropertyName("location_name")]
        [Required(AllowEmptyStrings = true)]
        public string Location_name { get; set; }

        [JsonPropertyName("muted")]
        public bool Muted { get; set; }

        [JsonPropertyName("severity")]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqAnomalySeverity Severity { get; set; }

        [JsonPropertyName("anomaly_type")]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqAnomalyType Anomaly_type { get; set; }

        [JsonPropertyName("last_detected_time")]
        public long Last_detected_time { get; set; }

        [JsonPropertyName("device_id")]
        public long Device_id { get; set; }

        [JsonPropertyName("device_name")]
        [Required(AllowEmptyStrings = true)]
        public string Device_name { get; set; }

        [JsonPropertyName("device_model")]
        [Required(AllowEmptyStrings = true)]
        public string Device_model { get; set; }

        [JsonPropertyName("device_make")]
        [Required(AllowEmptyStrings = true)]
        public string Device_make { get; set; }

        [JsonPropertyName("switch_stack")]
        public bool Switch_stack { get; set; }

        [JsonPropertyName("category")]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqDeviceCategory Category { get; set; }

        [JsonPropertyName("interface_name")]
        [Required(AllowEmptyStrings = true)]
        public string Interface_name { get; set; }

        [JsonPropertyName("location_id")]
        public long Location_id { get; set; }

        [JsonPropertyName("anomaly_id")]
        public string Anomaly_id { get; set; }

        [JsonPropertyName("frequency")]
        public string Frequency { get; set; }

        [JsonPropertyName("channel_number")]
        public int Channel_number { get; set; }

        [JsonPropertyName("channel_mode")]
        public string Channel_mode { get; set; }

        [JsonPropertyName("recommended_action")]
        public string Recommended_action { get; set; }

        [JsonPropertyName("issue")]
        public string Issue { get; set; }

        [JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}
