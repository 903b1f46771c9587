/*
 * Holds the body for switching an SSID to pre-shared-key mode, read and written with
 * System.Text.Json. Enum fields travel as their member names through JsonStringEnumConverter. The
 * DataAnnotations limits, such as the minimum key length of 8, are checked only when a validator
 * is run, not during serialization. Any JSON property that has no matching field goes into
 * AdditionalProperties on read and is written back on write, so unknown fields survive a round
 * trip.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System = global::System;

    #pragma warning disable 8618, 8603

    /// <summary>
    /// Set SSID Mode PSK
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqSetSsidModePskRequest 
    {
    /// <summary>
    /// Backing store for AdditionalProperties. It stays null until the getter first runs or the
    /// setter is called, so an instance whose extra fields are never read allocates no dictionary.
    /// </summary>
    private IDictionary<string, object>? _additionalProperties;

    /// <summary>
    /// Key management for WPA-PSK.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_management")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidPskKeyManagement Key_management { get; set; } = default!;

    /// <summary>
    /// Encryption method for WPA-PSK.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("encryption_method")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidPskEncryptionMethod Encryption_method { get; set; } = default!;

    /// <summary>
    /// WPA anti-logging threshold.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("anti_logging_threshold")]
    public int Anti_logging_threshold { get; set; } = default!;

    /// <summary>
    /// WPA key type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_type")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidKeyType Key_type { get; set; } = default!;

    /// <summary>
    /// WPA key.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("key_value")]
    [global::System.ComponentModel.DataAnnotations.Required]
    [global::System.ComponentModel.DataAnnotations.StringLength(2147483647, MinimumLength = 8)]
    public string Key_value { get; set; } = default!;

    /// <summary>
    /// SAE group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("sae_group")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqSsidSaeGroup Sae_group { get; set; } = default!;

    /// <summary>
    /// Transition mode.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("transition_mode")]
    public bool Transition_mode { get; set; } = default!;

        /// <summary>
        /// Marked as extension data: on deserialization System.Text.Json places every unmatched
        /// property here, and on serialization each entry is written as a top-level property beside
        /// the named ones.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            // Creates the dictionary on first access and keeps it, so callers can add entries
            // without a null check. If the setter has stored null, the next get makes a fresh
            // empty dictionary.
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            // Stores the caller's dictionary reference as is, so later changes the caller makes to
            // that dictionary show up in the serialized output.
            set { _additionalProperties = value; }
        }
    }

    #pragma warning restore 8618, 8603
}
