namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.DataAnnotations;
    using System.Text.Json;
    using System.Text.Json.Serialization;

    [System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqOperationMetadata
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        [JsonPropertyName("status")]
        [Required(AllowEmptyStrings = true)]
        [JsonConverter(typeof(JsonStringEnumConverter))]
        public XiqOperationStatus Status { get; set; }
        
        [JsonPropertyName("cancelable")]
        public bool Cancelable { get; set; }
        
        [JsonPropertyName("percentage")]
        [Range(0, 100)]
        public int Percentage { get; set; }
        
        [JsonPropertyName("step")]
        public string Step { get; set; }
        
        [JsonPropertyName("create_time")]
        [Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Create_time { get; set; }

        [JsonPropertyName("update_time")]
        [Required(AllowEmptyStrings = true)]
        public System.DateTimeOffset Update_time { get; set; }

        [JsonPropertyName("start_time")]
        public System.DateTimeOffset Start_time { get; set; }
        
        [JsonPropertyName("end_time")]
        public System.DateTimeOffset End_time { get; set; }
        
        [JsonPropertyName("expires_in")]
        public long Expires_in { get; set; }

        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }
    }
}
