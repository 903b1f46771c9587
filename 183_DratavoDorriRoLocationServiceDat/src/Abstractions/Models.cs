#nullable enable

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqClient  
    {
        [System.Text.Json.Serialization.JsonPropertyName("id")]
        public long Id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("create_time")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Create_time { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("update_time")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Update_time { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("org_id")]
        public long Org_id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("location_id")]
        public long Location_id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_id")]
        public long Device_id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("hostname")]
        public string Hostname { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("mac_address")]
        public string Mac_address { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ip_address")]
        public string Ip_address { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ipv6_address")]
        public string Ipv6_address { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("os_type")]
        public string Os_type { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("username")]
        public string Username { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("user_profile_name")]
        public string User_profile_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("connected")]
        public bool Connected { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("online_time")]
        public System.DateTimeOffset Online_time { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("offline_time")]
        public System.DateTimeOffset Offline_time { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("vlan")]
        public int Vlan { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("connection_type")]
        public int Connection_type { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("ssid")]
        public string Ssid { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("port")]
        public string Port { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("org_name")]
        public string Org_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_function")]
        public int Device_function { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_mac_address")]
        public string Device_mac_address { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("device_name")]
        public string Device_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("auth")]
        public int Auth { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("channel")]
        public int Channel { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("client_health")]
        public int Client_health { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("application_health")]
        public int Application_health { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("radio_health")]
        public int Radio_health { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("network_health")]
        public int Network_health { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("radio_type")]
        public int Radio_type { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("encryption_method")]
        public int Encryption_method { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("interface_name")]
        public string Interface_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("bssid")]
        public string Bssid { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("rssi")]
        public int Rssi { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("snr")]
        public int Snr { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("category")]
        public string Category { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("mobility")]
        public string Mobility { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("port_type_name")]
        public string Port_type_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("wing_ap")]
        public bool Wing_ap { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("vendor")]
        public string Vendor { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("locations")]
        public System.Collections.Generic.ICollection<Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions.XiqLocationLegend> Locations { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("product_type")]
        public string Product_type { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("alias")]
        public string Alias { get; set; }

        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [System.Text.Json.Serialization.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}

#nullable enable

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqApiTokenInfo  
    {
        [System.Text.Json.Serialization.JsonPropertyName("user_name")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string User_name { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("user_id")]
        public long User_id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("role")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Role { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("owner_id")]
        public long Owner_id { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("data_center")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Data_center { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("issued_at")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Issued_at { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("expiration_time")]
        public System.DateTimeOffset Expiration_time { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("expires_in")]
        public long Expires_in { get; set; }

        [System.Text.Json.Serialization.JsonPropertyName("scopes")]
        [System.ComponentModel.DataAnnotations.Required]
        public System.Collections.Generic.ICollection<string> Scopes { get; set; } = new System.Collections.ObjectModel.Collection<string>();

        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [System.Text.Json.Serialization.JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}
