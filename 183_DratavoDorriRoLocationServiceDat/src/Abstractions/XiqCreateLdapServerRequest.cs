using System = global::System;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client.Abstractions
{

#pragma warning disable // Disable all warnings

    /// <summary>
    /// Used to create a new LDAP server
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("NJsonSchema", "14.2.0.0 (NJsonSchema v11.1.0.0 (Newtonsoft.Json v13.0.0.0))")]
    public class XiqCreateLdapServerRequest 
    {
        private System.Collections.Generic.IDictionary<string, object> _additionalProperties;

        /// <summary>Gets or sets the unique name for this LDAP server (alias)</summary>
        [System.Text.Json.Serialization.JsonPropertyName("name")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Name { get; set; } 

        /// <summary>Gets or sets the description of this LDAP server</summary>
        [System.Text.Json.Serialization.JsonPropertyName("description")]
        public string Description { get; set; } 

        /// <summary>Gets or sets indicates if TLS with CA certification verification should be used for secured server connection</summary>
        [System.Text.Json.Serialization.JsonPropertyName("enable_tls")]
        public bool Enable_tls { get; set; } 

        /// <summary>Gets or sets the username of the LDAP bind DN</summary>
        [System.Text.Json.Serialization.JsonPropertyName("bind_dn")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Bind_dn { get; set; } 

        /// <summary>Gets or sets the password of the LDAP bind DN</summary>
        [System.Text.Json.Serialization.JsonPropertyName("bind_dn_password")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Bind_dn_password { get; set; } 

        /// <summary>Gets or sets LDAP base DN. The string cannot be empty and cannot contain "=" signs.</summary>
        [System.Text.Json.Serialization.JsonPropertyName("base_dn")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        public string Base_dn { get; set; } 

        /// <summary>Gets or sets the L3 Address Profile ID</summary>
        [System.Text.Json.Serialization.JsonPropertyName("l3_address_profile_id")]
        public long L3_address_profile_id { get; set; } 

        [System.Text.Json.Serialization.JsonPropertyName("protocol_type")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqLdapProtocolType Protocol_type { get; set; } 

        /// <summary>Gets or sets specify whether to enable automatic realm stripping for user login name</summary>
        [System.Text.Json.Serialization.JsonPropertyName("enable_strip_realm_name")]
        public bool Enable_strip_realm_name { get; set; } 

        /// <summary>
        /// Gets or sets destination port of the LDAP server. A port number in the range of 1-65535 is valid. If not specified, port 389 
        /// will be assigned when TLS is not used for LDAP server connection. Otherwise, port 636 will be assigned.
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("destination_port")]
        [System.ComponentModel.DataAnnotations.Range(1, 2147483647)]
        public int Destination_port { get; set; } 

        [System.Text.Json.Serialization.JsonPropertyName("verification_mode")]
        [System.ComponentModel.DataAnnotations.Required(AllowEmptyStrings = true)]
        [System.Text.Json.Serialization.JsonConverter(typeof(System.Text.Json.Serialization.JsonStringEnumConverter))]
        public XiqLdapServerVerificationMode Verification_mode { get; set; } 

        /// <summary>
        /// Gets or sets the CA certificate ID. The CA certificate is used to verify the server certificate during a secured server 
        /// connection
        /// </summary>
        [System.Text.Json.Serialization.JsonPropertyName("ca_certificate_id")]
        public long Ca_certificate_id { get; set; } 

        /// <summary>Gets or sets the client certificate ID</summary>
        [System.Text.Json.Serialization.JsonPropertyName("client_certificate_id")]
        public long Client_certificate_id { get; set; } 

        /// <summary>Gets or sets the client private key ID</summary>
        [System.Text.Json.Serialization.JsonPropertyName("client_key_id")]
        public long Client_key_id { get; set; } 

        /// <summary>Gets or sets the client private key password</summary>
        [System.Text.Json.Serialization.JsonPropertyName("client_key_password")]
        public string Client_key_password { get; set; } 

            [System.Text.Json.Serialization.JsonExtensionData]
            public System.Collections.Generic.IDictionary<string, object> AdditionalProperties
            {
                get { return _additionalProperties ?? (_additionalProperties = new System.Collections.Generic.Dictionary<string, object>()); }
                set { _additionalProperties = value; }
            }
    
    }

#pragma warning restore  // Disable all warnings

}
