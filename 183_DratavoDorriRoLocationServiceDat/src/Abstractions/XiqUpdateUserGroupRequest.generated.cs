/*
 * Holds the body for updating a user group, serialized with System.Text.Json. Scalar fields cover
 * the name, description, password database location and type, several bool flags, a per-key client
 * limit, the PCG type and client registration. Password, expiration and delivery settings travel
 * as nested objects that start as fresh instances, so a new request already carries all three.
 * Enum fields are written as member names, and unmatched JSON properties are kept in
 * AdditionalProperties.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System = global::System;

    #pragma warning disable 8618, 8603

    /// <summary>
    /// Update User Group
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqUpdateUserGroupRequest 
    {
    /// <summary>
    /// Backing store for AdditionalProperties; null until first read or assignment.
    /// </summary>
    private IDictionary<string, object>? _additionalProperties;

    /// <summary>
    /// Name of the user group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("name")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    public string Name { get; set; } = default!;

    /// <summary>
    /// User group description.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("description")]
    public string? Description { get; set; }

    /// <summary>
    /// Password database location.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_db_location")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqPasswordDbLocation Password_db_location { get; set; } = default!;

    /// <summary>
    /// A plain bool with no Required mark. Left unset it holds false, and with default serializer
    /// options it is still written as false because a value type always has a value.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("ppsk_use_only")]
    public bool Ppsk_use_only { get; set; } = default!;

    /// <summary>
    /// Password type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_type")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqPasswordType Password_type { get; set; } = default!;

    /// <summary>
    /// Independent of Max_clients_per_ppsk below: setting the count does not change this flag, so
    /// both must be set together when a limit is wanted.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("enable_max_clients_per_ppsk")]
    public bool Enable_max_clients_per_ppsk { get; set; } = default!;

    /// <summary>
    /// PPSK max clients per random key.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("max_clients_per_ppsk")]
    public int Max_clients_per_ppsk { get; set; } = default!;

    /// <summary>
    /// Defaults to false like the other flags. Pcg_type below is an optional enum that holds its
    /// zero member when not assigned.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("pcg_use_only")]
    public bool Pcg_use_only { get; set; } = default!;

    /// <summary>
    /// PCG type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("pcg_type")]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqPcgType Pcg_type { get; set; } = default!;

    /// <summary>
    /// If true, enable client registration for this user group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("enable_cwp_reg")]
    public bool Enable_cwp_reg { get; set; } = default!;

        /// <summary>
        /// Extension data: unmatched JSON properties land here on read and are written as top-level
        /// properties on write.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            // Creates the dictionary on first access and caches it, so the getter never yields
            // null.
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            // Replaces the stored reference directly; a later read after assigning null creates a
            // new empty dictionary.
            set { _additionalProperties = value; }
        }

    /// <summary>
    /// Initialized to a new instance, so the Required check passes without extra setup. It fails
    /// only if null is assigned or the JSON supplies null for password_settings.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqPasswordSettings Password_settings { get; set; } = new XiqPasswordSettings();

    /// <summary>
    /// Serialized as a nested object under expiration_settings. Assigning a new instance replaces
    /// the whole object rather than merging its fields.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("expiration_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqExpirationSettings Expiration_settings { get; set; } = new XiqExpirationSettings();

    /// <summary>
    /// Also starts as a new instance, so it is written as an object even when the caller never
    /// touches it.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("delivery_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqDeliverySettings Delivery_settings { get; set; } = new XiqDeliverySettings();

    }

    #pragma warning restore 8618, 8603
}
