using System.Text.Json.Serialization;


namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqAccountingLog
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("org_id")]
        public long Org_id { get; set; }

        [JsonPropertyName("timestamp")]
        public long Timestamp { get; set; }

        [JsonPropertyName("vhm_id")]
        public string Vhm_id { get; set; }

        [JsonPropertyName("device_serial_number")]
        public string Device_serial_number { get; set; }

        [JsonPropertyName("acct_session_id")]
        public string Acct_session_id { get; set; }

        [JsonPropertyName("acct_multi_id")]
        public string Acct_multi_id { get; set; }

        [JsonPropertyName("group_name")]
        public string Group_name { get; set; }

        [JsonPropertyName("nas_ip_address")]
        public string Nas_ip_address { get; set; }

        [JsonPropertyName("nas_port")]
        public string Nas_port { get; set; }

        [JsonPropertyName("nas_port_type")]
        public string Nas_port_type { get; set; }

        [JsonPropertyName("acct_start_time")]
        public long Acct_start_time { get; set; }

        [JsonPropertyName("acct_stop_time")]
        public long Acct_stop_time { get; set; }

        [JsonPropertyName("acct_session_time")]
        public long Acct_session_time { get; set; }

        [JsonPropertyName("acct_authentic")]
        public string Acct_authentic { get; set; }

        [JsonPropertyName("connect_info")]
        public string Connect_info { get; set; }

        [JsonPropertyName("acct_input_octets")]
        public long Acct_input_octets { get; set; }

        [JsonPropertyName("acct_output_octets")]
        public long Acct_output_octets { get; set; }

        [JsonPropertyName("called_station_id")]
        public string Called_station_id { get; set; }

        [JsonPropertyName("calling_station_id")]
        public string Calling_station_id { get; set; }

        [JsonPropertyName("acct_terminate_cause")]
        public string Acct_terminate_cause { get; set; }

        [JsonPropertyName("service_type")]
        public string Service_type { get; set; }

        [JsonPropertyName("framed_ip_address")]
        public string Framed_ip_address { get; set; }

        [JsonPropertyName("acct_start_delay")]
        public long Acct_start_delay { get; set; }

        [JsonPropertyName("acct_stop_delay")]
        public long Acct_stop_delay { get; set; }

        [JsonPropertyName("ssid")]
        public string Ssid { get; set; }

        [JsonPropertyName("identity")]
        public string Identity { get; set; }

        [JsonPropertyName("nas_identifier")]
        public string Nas_identifier { get; set; }

        [JsonPropertyName("mgmt_mac_address")]
        public string Mgmt_mac_address { get; set; }

        [JsonPropertyName("attribute_num")]
        public int Attribute_num { get; set; }

        [JsonPropertyName("event_time")]
        public long Event_time { get; set; }

        [JsonPropertyName("usage")]
        public long Usage { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties { get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); } set { _additionalProperties = value; } }
    }
}
