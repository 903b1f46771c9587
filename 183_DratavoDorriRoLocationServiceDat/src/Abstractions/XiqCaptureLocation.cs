namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{

#pragma warning disable // Disable all warnings

    /// <summary>
    /// The capture location object. The parameters passed in are used as default values for CWP container pushes.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqCaptureLocation 
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        /// <summary>Gets or sets direction.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("direction")]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqCaptureDirectionSelection  Direction { get; set; } 

        /// <summary>Gets or sets radio.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("radio")]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqCaptureRadioSelection  Radio { get; set; } 

        /// <summary>Gets or sets wired_interface.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("wired_interface")]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqCaptureWiredSelection  Wired_interface { get; set; } 

        /// <summary>Gets or sets wireless_band.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("wireless_band")]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqCaptureBandSelection  Wireless_band { get; set; } 

        /// <summary>Gets or sets the selectable wired filter types.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("wired_filters")]
        public System.Collections.Generic.ICollection<XiqWiredFilterType> Wired_filters { get; set; } 

        /// <summary>Gets or sets the selectable wireless filter types.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("wireless_filters")]
        public System.Collections.Generic.ICollection<XiqWirelessFilterType> Wireless_filters { get; set; } 

            [System.Text.Json.Serialization.JsonExtensionData]
            public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
            {
                get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
                set { _additionalProperties = value; }
            }
    
    }

#pragma warning restore  // Disable all warnings

}
