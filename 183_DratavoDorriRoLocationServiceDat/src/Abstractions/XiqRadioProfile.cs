namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json.Serialization;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqUpdateRadioProfileRequest 
    {
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("description")]
        public string? Description { get; set; }
        [JsonPropertyName("transmission_power")]
        [Range(1, 20)]
        public int Transmission_power { get; set; } = default!;
        [JsonPropertyName("max_transmit_power")]
        [Range(10, 20)]
        public int Max_transmit_power { get; set; } = default!;
        [JsonPropertyName("transmission_power_floor")]
        [Range(2, 20)]
        public int Transmission_power_floor { get; set; } = default!;
        [JsonPropertyName("transmission_power_max_drop")]
        [Range(0, 18)]
        public int Transmission_power_max_drop { get; set; } = default!;
        [JsonPropertyName("max_clients")]
        [Range(1, 255)]
        public int Max_clients { get; set; } = default!;
        [JsonPropertyName("enable_client_transmission_power")]
        public bool Enable_client_transmission_power { get; set; } = default!;
        [JsonPropertyName("client_transmission_power")]
        [Range(1, 20)]
        public int Client_transmission_power { get; set; } = default!;
        [JsonPropertyName("radio_mode")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqRadioMode Radio_mode { get; set; } = default!;
        [JsonPropertyName("enable_ofdma")]
        public bool Enable_ofdma { get; set; } = default!;

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties;

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object?>()); }
            set { _additionalProperties = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqRadioProfile 
    {
        [JsonPropertyName("id")]
        public long Id { get; set; } = default!;
        [JsonPropertyName("create_time")]
        [Required(AllowEmptyStrings = true)]
        public DateTimeOffset Create_time { get; set; } = default!;
        [JsonPropertyName("update_time")]
        [Required(AllowEmptyStrings = true)]
        public DateTimeOffset Update_time { get; set; } = default!;
        [JsonPropertyName("name")]
        public string? Name { get; set; }
        [JsonPropertyName("predefined")]
        public bool Predefined { get; set; } = default!;
        [JsonPropertyName("description")]
        public string? Description { get; set; }
        [JsonPropertyName("transmission_power")]
        public int Transmission_power { get; set; } = default!;
        [JsonPropertyName("max_transmit_power")]
        public int Max_transmit_power { get; set; } = default!;
        [JsonPropertyName("transmission_power_floor")]
        public int Transmission_power_floor { get; set; } = default!;
        [JsonPropertyName("transmission_power_max_drop")]
        public int Transmission_power_max_drop { get; set; } = default!;
        [JsonPropertyName("max_clients")]
        public int Max_clients { get; set; } = default!;
        [JsonPropertyName("enable_client_transmission_power")]
        public bool Enable_client_transmission_power { get; set; } = default!;
        [JsonPropertyName("client_transmission_power")]
        public int Client_transmission_power { get; set; } = default!;
        [JsonPropertyName("enable_ofdma")]
        public bool Enable_ofdma { get; set; } = default!;
        [JsonPropertyName("radio_mode")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqRadioMode Radio_mode { get; set; } = default!;
        [JsonPropertyName("neighborhood_analysis_id")]
        public long Neighborhood_analysis_id { get; set; } = default!;
        [JsonPropertyName("channel_selection_id")]
        public long Channel_selection_id { get; set; } = default!;
        [JsonPropertyName("radio_usage_optimization_id")]
        public long Radio_usage_optimization_id { get; set; } = default!;
        [JsonPropertyName("miscellaneous_settings_id")]
        public long Miscellaneous_settings_id { get; set; } = default!;
        [JsonPropertyName("presence_server_settings_id")]
        public long Presence_server_settings_id { get; set; } = default!;
        [JsonPropertyName("sensor_scan_settings_id")]
        public long Sensor_scan_settings_id { get; set; } = default!;

        private System.Collections.Generic.IDictionary<string, object?> _additionalProperties;

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object?> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object?>()); }
            set { _additionalProperties = value; }
        }
    }
}
