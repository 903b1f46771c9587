/*
 * Holds one country record read from or written to JSON, with each property tied to a snake_case
 * JSON key. JSON members that match no declared key are kept in AdditionalProperties instead of
 * being dropped, so they are written back out on serialization.
 */
using System.Text.Json.Serialization;

// ReSharper disable once CheckNamespace
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    [global::System.CodeDom.Compiler.GeneratedCode("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public partial class XiqCountry
    {
        [JsonPropertyName("dial_code")]
        public string Dial_code { get; set; }


        [JsonPropertyName("alpha2_code")]
        public string Alpha2_code { get; set; }


        /// <summary>
        /// Range(1, 999) is enforced only by DataAnnotations validation, not by System.Text.Json
        /// itself; a JSON value of 0 deserializes fine but fails Validator checks.
        /// </summary>
        [JsonPropertyName("country_code")]
        [System.ComponentModel.DataAnnotations.Range(1, 999)]
        public int Country_code { get; set; }


        /// <summary>
        /// Stays null when the JSON omits this key, because no default collection is created.
        /// </summary>
        [JsonPropertyName("internal_country_codes")]
        public System.Collections.Generic.ICollection<int> Internal_country_codes { get; set; }


        [JsonPropertyName("short_name")]
        public string Short_name { get; set; }


        [JsonPropertyName("name_en")]
        public string Name_en { get; set; }


        [JsonPropertyName("name_jp")]
        public string Name_jp { get; set; }


        [JsonPropertyName("name_fr")]
        public string Name_fr { get; set; }


        [JsonPropertyName("name_de")]
        public string Name_de { get; set; }


        [JsonPropertyName("name_it")]
        public string Name_it { get; set; }


        [JsonPropertyName("name_pt")]
        public string Name_pt { get; set; }


        [JsonPropertyName("name_zh")]
        public string Name_zh { get; set; }


        [JsonPropertyName("name_es")]
        public string Name_es { get; set; }


        [JsonPropertyName("name_ko")]
        public string Name_ko { get; set; }


        private System.Collections.Generic.IDictionary<string, object> _additionalProperties; 

        /// <summary>
        /// During deserialization, any JSON key not declared above, such as an extra "currency"
        /// field, lands here.
        /// </summary>
        [JsonExtensionData]
        public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
        {
            // The getter lazily creates an empty dictionary, so reading never returns null even
            // after the setter assigns null.
            get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
            set { _additionalProperties = value; }
        }

    }
}
