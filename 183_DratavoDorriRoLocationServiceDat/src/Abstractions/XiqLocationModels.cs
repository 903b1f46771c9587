namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System.Text.Json.Serialization;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLocation
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("parent_id")]
        public long? Parent_id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("type")]
        public string Type { get; set; }

        [JsonPropertyName("children")]
        public System.Collections.Generic.ICollection<XiqLocation> Children { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLocationLegend
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqFloor
    {
        [JsonPropertyName("id")]
        public long Id { get; set; }

        [JsonPropertyName("parent_id")]
        public long Parent_id { get; set; }

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("measurement_unit")]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqMeasurementUnit Measurement_unit { get; set; }

        [JsonPropertyName("map_size_width")]
        public float Map_size_width { get; set; }

        [JsonPropertyName("map_size_height")]
        public float Map_size_height { get; set; }

        [JsonPropertyName("map_name")]
        public string Map_name { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqMeasurementUnit
    {
        [System.Runtime.Serialization.EnumMember(Value = @"FEET")]
        FEET = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"METERS")]
        METERS = 1,
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public enum XiqSortOrder
    {
        [System.Runtime.Serialization.EnumMember(Value = @"ASC")]
        ASC = 0,

        [System.Runtime.Serialization.EnumMember(Value = @"DESC")]
        DESC = 1,
    }

    /// <summary>A floor map image; <see cref="Data"/> holds the image as base64.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLocationTreeMap
    {
        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonPropertyName("data")]
        public string Data { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLocationTreeDevice
    {
        [JsonPropertyName("device_name")]
        public string Device_name { get; set; }

        [JsonPropertyName("mac_address")]
        public string Mac_address { get; set; }

        [JsonPropertyName("location_id")]
        public long Location_id { get; set; }

        [JsonPropertyName("x")]
        public double X { get; set; }

        [JsonPropertyName("y")]
        public double Y { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqDeviceLldpCdpInfo
    {
        [JsonPropertyName("interface_name")]
        public string Interface_name { get; set; }

        [JsonPropertyName("system_name")]
        public string System_name { get; set; }

        [JsonPropertyName("port_id")]
        public string Port_id { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqRadioEntity
    {
        [JsonPropertyName("device_id")]
        public long Device_id { get; set; }

        [JsonPropertyName("radios")]
        public System.Collections.Generic.ICollection<XiqRadio> Radios { get; set; }
    }

    /// <summary>One radio of a device; its WLANs ("wlans") stay in <see cref="AdditionalProperties"/>.</summary>
    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqRadio
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [JsonPropertyName("name")]
        public string Name { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLoginRequest
    {
        [JsonPropertyName("username")]
        public string Username { get; set; }

        [JsonPropertyName("password")]
        public string Password { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqLoginResponse
    {
        [JsonPropertyName("access_token")]
        public string Access_token { get; set; }

        [JsonPropertyName("token_type")]
        public string Token_type { get; set; }

        [JsonPropertyName("expires_in")]
        public int Expires_in { get; set; }
    }

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqError
    {
        [JsonPropertyName("error_code")]
        public string Error_code { get; set; }

        [JsonPropertyName("error_id")]
        public string Error_id { get; set; }

        [JsonPropertyName("error_message")]
        public string Error_message { get; set; }
    }
}
