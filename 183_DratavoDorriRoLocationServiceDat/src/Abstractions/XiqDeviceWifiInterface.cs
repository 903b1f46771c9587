namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.CodeDom.Compiler;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;
    using Dratavo.DorriRo.LocationService.DataAdapters.Common;

    [GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqDeviceWifiInterface
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;
        [JsonPropertyName("frequency")]
        public string Frequency { get; set; }

        [JsonPropertyName("ssid_count")]
        public int Ssid_count { get; set; }

        [JsonPropertyName("client_count")]
        public long Client_count { get; set; }

        [JsonPropertyName("neighbor_clients")]
        public long Neighbor_clients { get; set; }

        [JsonPropertyName("channel_util")]
        public int Channel_util { get; set; }

        [JsonPropertyName("channel")]
        public int Channel { get; set; }

        [JsonPropertyName("channel_width")]
        public int Channel_width { get; set; }

        [JsonPropertyName("tx_utilization")]
        public long Tx_utilization { get; set; }

        [JsonPropertyName("rx_utilization")]
        public long Rx_utilization { get; set; }

        [JsonPropertyName("tx_byte_count")]
        public long Tx_byte_count { get; set; }

        [JsonPropertyName("rx_byte_count")]
        public long Rx_byte_count { get; set; }

        [JsonPropertyName("noise_floor")]
        public long Noise_floor { get; set; }

        [JsonPropertyName("crc_error_frame")]
        public long Crc_error_frame { get; set; }

        [JsonPropertyName("tx_retry_frame")]
        public long Tx_retry_frame { get; set; }

        [JsonPropertyName("rx_retry_frame")]
        public long Rx_retry_frame { get; set; }
        [JsonPropertyName("unicast_tx_packet_count")]
        public long Unicast_tx_packet_count { get; set; }

        [JsonPropertyName("unicast_rx_packet_count")]
        public long Unicast_rx_packet_count { get; set; }

        [JsonPropertyName("broadcast_tx_packet_count")]
        public long Broadcast_tx_packet_count { get; set; }

        [JsonPropertyName("broadcast_rx_packet_count")]
        public long Broadcast_rx_packet_count { get; set; }

        [JsonPropertyName("tx_air_time")]
        public long Tx_air_time { get; set; }

        [JsonPropertyName("rx_air_time")]
        public long Rx_air_time { get; set; }

        [JsonPropertyName("total_utilization")]
        public long Total_utilization { get; set; }

        [JsonPropertyName("scan_avg_interference")]
        public int Scan_avg_interference { get; set; }

        [JsonPropertyName("mac_address")]
        public string Mac_address { get; set; }

        [JsonPropertyName("power")]
        public int Power { get; set; }

        [JsonPropertyName("rx_errors")]
        public long Rx_errors { get; set; }

        [JsonPropertyName("tx_errors")]
        public long Tx_errors { get; set; }

        [JsonPropertyName("interface_name")]
        public string Interface_name { get; set; }

        [JsonPropertyName("radio_profile_name")]
        public string Radio_profile_name { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties 
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

}
