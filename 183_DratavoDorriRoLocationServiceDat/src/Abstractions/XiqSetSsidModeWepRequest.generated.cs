/*
 * Holds the body for switching an SSID to WEP mode, read and written with System.Text.Json. Key
 * management and encryption method are marked Required, but as enums they always hold a value, so
 * that mark never fails. Authentication method, default key and key type are optional enums, also
 * sent by member name. The four key strings are nullable, and each is limited to 5 to 13
 * characters by StringLength: a 4-character key fails, 13 passes and 14 fails, while a null key
 * passes. These limits apply only when a validator runs. Unmatched JSON properties are kept in
 * AdditionalProperties.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System = global::System;

    #pragma warning disable 8618, 8603

    /// <summary>
    /// Set SSID Mode WEP
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqSetSsidModeWepRequest 
    {
    /// <summary>
    /// Backing store for AdditionalProperties; it remains null until the property is first read or
    /// assigned.
    /// </summary>
    private IDictionary<string, object>? _additionalProperties;

    /// <summary>
    /// Key management WEP.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_management")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidWepKeyManagement Key_management { get; set; } = default!;

    /// <summary>
    /// WEP encryption method.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("encryption_method")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidWepEncryptionMethod Encryption_method { get; set; } = default!;

    /// <summary>
    /// WEP authentication method.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("authentication_method")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidWepAuthenticationMethod Authentication_method { get; set; } = default!;

    /// <summary>
    /// WEP default key.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("default_key")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidWepDefaultKey Default_key { get; set; } = default!;

    /// <summary>
    /// WEP key type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_type")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidKeyType Key_type { get; set; } = default!;

    /// <summary>
    /// WEP key 1.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_value")]
    [global::System.ComponentModel.DataAnnotations.StringLength(13, MinimumLength = 5)]
    public string? Key_value { get; set; }

    /// <summary>
    /// WEP key 2.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_value2")]
    [global::System.ComponentModel.DataAnnotations.StringLength(13, MinimumLength = 5)]
    public string? Key_value2 { get; set; }

    /// <summary>
    /// WEP key 3.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_value3")]
    [global::System.ComponentModel.DataAnnotations.StringLength(13, MinimumLength = 5)]
    public string? Key_value3 { get; set; }

    /// <summary>
    /// WEP key 4.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_value4")]
    [global::System.ComponentModel.DataAnnotations.StringLength(13, MinimumLength = 5)]
    public string? Key_value4 { get; set; }

    /// <summary>
    /// Radius server group id.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("radius_server_group_id")]
    public long Radius_server_group_id { get; set; } = default!;

        /// <summary>
        /// Receives every JSON property not mapped above when reading, and writes each stored entry
        /// back as a top-level property when serializing, so fields this model lacks are preserved.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            // Lazily creates and caches an empty dictionary, so the getter never returns null even
            // after null was assigned through the setter.
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            // Assignment replaces the whole store with the given reference; entries are not merged
            // with any that were already present.
            set { _additionalProperties = value; }
        }
    }

    #pragma warning restore 8618, 8603
}
