/*
 * Models a stored user group, with System.Text.Json mapping snake_case JSON names onto the
 * properties. It shares most fields with XiqUpdateUserGroupRequest but lacks the two per-PPSK
 * client limit fields, and it adds an entry id, an organization id, create and update times, a
 * predefined flag, a user count and the list of SSIDs. The times are DateTimeOffset values. If
 * either time is missing from the JSON, it keeps default(DateTimeOffset), and its Required mark
 * does not flag this because a value type is never null. Enums are read by member name, and
 * unmatched properties go to AdditionalProperties.
 */
using System.Collections.Generic;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{
    using System = global::System;

    #pragma warning disable 8618, 8603

    /// <summary>
    /// User Group
    /// </summary>
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqUserGroup 
    {
    /// <summary>
    /// Backing store for AdditionalProperties; stays null until the property is read or assigned,
    /// which avoids allocating a dictionary per instance.
    /// </summary>
    private IDictionary<string, object>? _additionalProperties;

    /// <summary>
    /// Entry id.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("id")]
    public long Id { get; set; } = default!;

    /// <summary>
    /// Create time.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("create_time")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    public System.DateTimeOffset Create_time { get; set; } = default!;

    /// <summary>
    /// Update time.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("update_time")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    public System.DateTimeOffset Update_time { get; set; } = default!;

    /// <summary>
    /// The id of the organization.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("org_id")]
    public long Org_id { get; set; } = default!;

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
    /// If true, this is a predefined user group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("predefined")]
    public bool Predefined { get; set; } = default!;

    /// <summary>
    /// Password database location.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_db_location")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqPasswordDbLocation Password_db_location { get; set; } = default!;

    /// <summary>
    /// Password type.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_type")]
    [global::System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
    [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
    public XiqPasswordType Password_type { get; set; } = default!;

    /// <summary>
    /// Has no Required mark: if pcg_use_only is absent from the JSON, this stays false,
    /// indistinguishable from an explicit false.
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
    /// Same behavior as Pcg_use_only: a missing ppsk_use_only reads as false.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("ppsk_use_only")]
    public bool Ppsk_use_only { get; set; } = default!;

    /// <summary>
    /// If true, enable client registration for this user group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("enable_cwp_reg")]
    public bool Enable_cwp_reg { get; set; } = default!;

    /// <summary>
    /// Count of users in the user group.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("user_count")]
    public int User_count { get; set; } = default!;

        /// <summary>
        /// Catches every JSON property without a matching member here, so new fields the payload
        /// may carry are kept and written back on serialization.
        /// </summary>
        [System.Text.Json.Serialization.JsonExtensionData]
        public IDictionary<string, object> AdditionalProperties
        {
            // Lazily creates and caches the dictionary, so reading AdditionalProperties is always
            // non-null even after null was assigned.
            get { return _additionalProperties ?? (_additionalProperties = new Dictionary<string, object>()); }
            // Takes the given reference as is; entries already held are dropped, not merged.
            set { _additionalProperties = value; }
        }

    /// <summary>
    /// Starts as a new instance, so it is non-null after construction. A JSON null for
    /// password_settings sets it to null, which the Required mark then rejects when validated.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("password_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqPasswordSettings Password_settings { get; set; } = new XiqPasswordSettings();

    /// <summary>
    /// Nested expiration settings, also pre-created. When the JSON contains this object, the
    /// deserializer assigns its own instance in place of the initial one.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("expiration_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqExpirationSettings Expiration_settings { get; set; } = new XiqExpirationSettings();

    /// <summary>
    /// Pre-created delivery settings, following the same rules as the two settings objects above.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("delivery_settings")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public XiqDeliverySettings Delivery_settings { get; set; } = new XiqDeliverySettings();

    /// <summary>
    /// Initialized to an empty Collection&lt;string&gt;, so a payload without ssids leaves an empty
    /// list rather than null. When ssids is present, the deserializer assigns a new collection
    /// through the setter.
    /// </summary>
    [System.Text.Json.Serialization.JsonPropertyName("ssids")]
    [global::System.ComponentModel.DataAnnotations.Required]
    public System.Collections.Generic.ICollection<string> Ssids { get; set; } = new System.Collections.ObjectModel.Collection<string>();
    }

    #pragma warning restore 8618, 8603
}
