namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;
    using Dratavo.DorriRo.LocationService.DataAdapters.Common;

    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqDevice
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("create_time")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Create_time { get; set; }

        [JsonPropertyName("update_time")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Update_time { get; set; }

        [JsonPropertyName("org_id")]
        public long Org_id { get; set; }

        [JsonPropertyName("serial_number")]
        public string Serial_number { get; set; }

        [JsonPropertyName("service_tag")]
        public string Service_tag { get; set; }

        [JsonPropertyName("mac_address")]
        public string Mac_address { get; set; }

        [JsonPropertyName("device_function")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqDeviceFunction Device_function { get; set; }

        [JsonPropertyName("product_type")]
        public string Product_type { get; set; }

        [JsonPropertyName("hostname")]
        public string Hostname { get; set; }

        [JsonPropertyName("ip_address")]
        public string Ip_address { get; set; }

        [JsonPropertyName("software_version")]
        public string Software_version { get; set; }

        [JsonPropertyName("device_admin_state")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqDeviceAdminState Device_admin_state { get; set; }

        [JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [JsonPropertyName("last_connect_time")]
        public System.DateTimeOffset Last_connect_time { get; set; }

        [JsonPropertyName("network_policy_name")]
        public string Network_policy_name { get; set; }

        [JsonPropertyName("network_policy_id")]
        public long Network_policy_id { get; set; }

        [JsonPropertyName("primary_ntp_server_address")]
        public string Primary_ntp_server_address { get; set; }

        [JsonPropertyName("primary_dns_server_address")]
        public string Primary_dns_server_address { get; set; }

        [JsonPropertyName("subnet_mask")]
        public string Subnet_mask { get; set; }

        [JsonPropertyName("default_gateway")]
        public string Default_gateway { get; set; }

        [JsonPropertyName("ipv6_address")]
        public string Ipv6_address { get; set; }

        [JsonPropertyName("ipv6_netmask")]
        public int Ipv6_netmask { get; set; }

        [JsonPropertyName("simulated")]
        public bool Simulated { get; set; }

        [JsonPropertyName("display_version")]
        public string Display_version { get; set; }

        [JsonPropertyName("active_clients")]
        public int Active_clients { get; set; }

        [JsonPropertyName("location_id")]
        public long Location_id { get; set; }

        [JsonPropertyName("locations")]
        public System.Collections.Generic.ICollection<XiqLocationLegend> Locations { get; set; }

        [JsonPropertyName("country_code")]
        public int Country_code { get; set; }

        [JsonPropertyName("description")]
        public string Description { get; set; }

        [JsonPropertyName("lldp_cdp_infos")]
        public System.Collections.Generic.ICollection<XiqDeviceLldpCdpInfo> Lldp_cdp_infos { get; set; }

        [JsonPropertyName("system_up_time")]
        public long System_up_time { get; set; }

        [JsonPropertyName("config_mismatch")]
        public bool Config_mismatch { get; set; }

        [JsonPropertyName("managed_by")]
        public string Managed_by { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties 
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

}
