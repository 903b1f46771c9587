namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;
    using Dratavo.DorriRo.LocationService.DataAdapters.Common;

    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqDeviceInstallationReport
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;
        [JsonPropertyName("onboarded")]
        public bool Onboarded { get; set; }

        [JsonPropertyName("location_name")]
        public string Location_name { get; set; }

        [JsonPropertyName("network_policy_name")]
        public string Network_policy_name { get; set; }

        [JsonPropertyName("device_template_name")]
        public string Device_template_name { get; set; }

        [JsonPropertyName("ip_address")]
        public string Ip_address { get; set; }

        [JsonPropertyName("default_gateway")]
        public string Default_gateway { get; set; }

        [JsonPropertyName("ntp_server")]
        public string Ntp_server { get; set; }

        [JsonPropertyName("dns_server")]
        public string Dns_server { get; set; }

        [JsonPropertyName("enable_poe")]
        public bool Enable_poe { get; set; }

        [JsonPropertyName("xiq_connectivity")]
        public bool Xiq_connectivity { get; set; }

        [JsonPropertyName("image_count")]
        public int Image_count { get; set; }

        [JsonPropertyName("image_names")]
        public System.Collections.Generic.ICollection<string> Image_names { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties 
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

}
