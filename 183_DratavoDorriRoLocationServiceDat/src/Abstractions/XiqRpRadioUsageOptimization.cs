namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqUpdateRpRadioUsageOptimizationRequest 
    {
        [JsonPropertyName("preamble")]
        public string Preamble { get; set; }
        [JsonPropertyName("beacon_period")]
        [Range(40, 3500)]
        public int Beacon_period { get; set; } = default!;
        [JsonPropertyName("enable_frame_burst")]
        public bool Enable_frame_burst { get; set; } = default!;
        [JsonPropertyName("enable_smart_antenna")]
        public bool Enable_smart_antenna { get; set; } = default!;
        [JsonPropertyName("enable_backhaul_failover")]
        public bool Enable_backhaul_failover { get; set; } = default!;
        [JsonPropertyName("wireless_backhaul_switch_trigger_time")]
        [Range(1, 5)]
        public int Wireless_backhaul_switch_trigger_time { get; set; } = default!;
        [JsonPropertyName("wired_backhaul_revert_hold_time")]
        [Range(1, 300)]
        public int Wired_backhaul_revert_hold_time { get; set; } = default!;
        [JsonPropertyName("enable_band_steering")]
        public bool Enable_band_steering { get; set; } = default!;
        [JsonPropertyName("band_steering_mode")]
        public string Band_steering_mode { get; set; }
        [JsonPropertyName("ratio_for5g_clients")]
        [Range(1, 100)]
        public int Ratio_for5g_clients { get; set; } = default!;
        [JsonPropertyName("ignore_initial_client_connection_number")]
        [Range(1, 100)]
        public int Ignore_initial_client_connection_number { get; set; } = default!;
        [JsonPropertyName("enable_client_load_balancing")]
        public bool Enable_client_load_balancing { get; set; } = default!;
        [JsonPropertyName("load_balancing_mode")]
        public string Load_balancing_mode { get; set; }
        [JsonPropertyName("crc_error_rate_per_device")]
        [Range(1, 99)]
        public int Crc_error_rate_per_device { get; set; } = default!;
        [JsonPropertyName("rf_interference_per_device")]
        [Range(1, 99)]
        public int Rf_interference_per_device { get; set; } = default!;
        [JsonPropertyName("average_airtime_per_client")]
        [Range(1, 5)]
        public int Average_airtime_per_client { get; set; } = default!;
        [JsonPropertyName("anchor_period")]
        [Range(10, 600)]
        public int Anchor_period { get; set; } = default!;
        [JsonPropertyName("neighbor_query_interval")]
        [Range(1, 600)]
        public int Neighbor_query_interval { get; set; } = default!;
        [JsonPropertyName("enable_weak_signal_probe_request_suppression")]
        public bool Enable_weak_signal_probe_request_suppression { get; set; } = default!;
        [JsonPropertyName("weak_snr_threshold")]
        [Range(1, 100)]
        public int Weak_snr_threshold { get; set; } = default!;
        [JsonPropertyName("enable_safety_net")]
        public bool Enable_safety_net { get; set; } = default!;
        [JsonPropertyName("safety_net_period")]
        [Range(5, 300)]
        public int Safety_net_period { get; set; } = default!;
        [JsonPropertyName("enable_high_density")]
        public bool Enable_high_density { get; set; } = default!;
        [JsonPropertyName("management_frame_basic_data_rate")]
        public string Management_frame_basic_data_rate { get; set; }
        [JsonPropertyName("enable_suppress_successive_probe_request")]
        public bool Enable_suppress_successive_probe_request { get; set; } = default!;
        [JsonPropertyName("probe_response_reduction_option")]
        public string Probe_response_reduction_option { get; set; }
        [JsonPropertyName("suppression_limit")]
        [Range(1, 10)]
        public int Suppression_limit { get; set; } = default!;
        [JsonPropertyName("enable_radio_balance")]
        public bool Enable_radio_balance { get; set; } = default!;
        [JsonPropertyName("mac_oui_ids")]
        public System.Collections.Generic.ICollection<long> Mac_oui_ids { get; set; }
        [JsonPropertyName("enable_ampdu")]
        public bool Enable_ampdu { get; set; } = default!;
        [JsonPropertyName("enable_mu_mimo")]
        public bool Enable_mu_mimo { get; set; } = default!;
        [JsonPropertyName("enable_ofdma_down_link")]
        public bool Enable_ofdma_down_link { get; set; } = default!;
        [JsonPropertyName("enable_ofdma_up_link")]
        public bool Enable_ofdma_up_link { get; set; } = default!;
        [JsonPropertyName("bss_coloring")]
        [Range(1, 63)]
        public int Bss_coloring { get; set; } = default!;
        [JsonPropertyName("enable_target_weak_time")]
        public bool Enable_target_weak_time { get; set; } = default!;

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties;

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object?>()); }
            set { _additionalProperties = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqRpRadioUsageOptimization 
    {
        [JsonPropertyName("id")]
        public long Id { get; set; } = default!;
        [JsonPropertyName("create_time")]
        [Required(AllowEmptyStrings = true)]
        public DateTimeOffset Create_time { get; set; } = default!;
        [JsonPropertyName("update_time")]
        [Required(AllowEmptyStrings = true)]
        public DateTimeOffset Update_time { get; set; } = default!;
        [JsonPropertyName("preamble")]
        public string Preamble { get; set; }
        [JsonPropertyName("beacon_period")]
        public int Beacon_period { get; set; } = default!;
        [JsonPropertyName("enable_frame_burst")]
        public bool Enable_frame_burst { get; set; } = default!;
        [JsonPropertyName("enable_smart_antenna")]
        public bool Enable_smart_antenna { get; set; } = default!;
        [JsonPropertyName("enable_backhaul_failover")]
        public bool Enable_backhaul_failover { get; set; } = default!;
        [JsonPropertyName("wireless_backhaul_switch_trigger_time")]
        public int Wireless_backhaul_switch_trigger_time { get; set; } = default!;
        [JsonPropertyName("wired_backhaul_revert_hold_time")]
        public int Wired_backhaul_revert_hold_time { get; set; } = default!;
        [JsonPropertyName("enable_band_steering")]
        public bool Enable_band_steering { get; set; } = default!;
        [JsonPropertyName("band_steering_mode")]
        public string Band_steering_mode { get; set; }
        [JsonPropertyName("ignore_initial_client_connection_number")]
        public int Ignore_initial_client_connection_number { get; set; } = default!;
        [JsonPropertyName("enable_client_load_balancing")]
        public bool Enable_client_load_balancing { get; set; } = default!;
        [JsonPropertyName("load_balancing_mode")]
        public string Load_balancing_mode { get; set; }
        [JsonPropertyName("crc_error_rate_per_device")]
        public int Crc_error_rate_per_device { get; set; } = default!;
        [JsonPropertyName("rf_interference_per_device")]
        public int Rf_interference_per_device { get; set; } = default!;
        [JsonPropertyName("average_airtime_per_client")]
        public int Average_airtime_per_client { get; set; } = default!;
        [JsonPropertyName("anchor_period")]
        public int Anchor_period { get; set; } = default!;
        [JsonPropertyName("neighbor_query_interval")]
        public int Neighbor_query_interval { get; set; } = default!;
        [JsonPropertyName("enable_weak_signal_probe_request_suppression")]
        public bool Enable_weak_signal_probe_request_suppression { get; set; } = default!;
        [JsonPropertyName("weak_snr_threshold")]
        public int Weak_snr_threshold { get; set; } = default!;
        [JsonPropertyName("enable_safety_net")]
        public bool Enable_safety_net { get; set; } = default!;
        [JsonPropertyName("safety_net_period")]
        public int Safety_net_period { get; set; } = default!;
        [JsonPropertyName("enable_high_density")]
        public bool Enable_high_density { get; set; } = default!;
        [JsonPropertyName("management_frame_basic_data_rate")]
        public string Management_frame_basic_data_rate { get; set; }
        [JsonPropertyName("enable_suppress_successive_probe_request")]
        public bool Enable_suppress_successive_probe_request { get; set; } = default!;
        [JsonPropertyName("probe_response_reduction_option")]
        public string Probe_response_reduction_option { get; set; }
        [JsonPropertyName("suppression_limit")]
        public int Suppression_limit { get; set; } = default!;
        [JsonPropertyName("enable_radio_balance")]
        public bool Enable_radio_balance { get; set; } = default!;
        [JsonPropertyName("enable_ampdu")]
        public bool Enable_ampdu { get; set; } = default!;
        [JsonPropertyName("enable_mu_mimo")]
        public bool Enable_mu_mimo { get; set; } = default!;
        [JsonPropertyName("enable_ofdma_down_link")]
        public bool Enable_ofdma_down_link { get; set; } = default!;
        [JsonPropertyName("enable_ofdma_up_link")]
        public bool Enable_ofdma_up_link { get; set; } = default!;
        [JsonPropertyName("bss_coloring")]
        public int Bss_coloring { get; set; } = default!;
        [JsonPropertyName("enable_target_weak_time")]
        public bool Enable_target_weak_time { get; set; } = default!;
        [JsonPropertyName("mac_ouis")]
        public System.Collections.Generic.ICollection<XiqRpMacOuiProfile> Mac_ouis { get; set; }
        [JsonPropertyName("ratio_for_5g_clients")]
        public int Ratio_for_5g_clients { get; set; } = default!;

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties;

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object?>()); }
            set { _additionalProperties = value; }
        }
    }
}
