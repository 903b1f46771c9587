using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// MobiControl connection data.
    /// </summary>
    public class McConnectionsData
    {
        /// <summary>
        /// Gets or sets the Connection Id.
        /// </summary>
        [JsonPropertyName("id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is the default connection.
        /// </summary>
        [JsonPropertyName("isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        [JsonPropertyName("connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the access url.
        /// </summary>
        [JsonPropertyName("accessUrl")]
        public string AccessUrl { get; set; }

        /// <summary>
        /// Gets or sets the local access url.
        /// </summary>
        [JsonPropertyName("localAccessUrl")]
        public string LocalAccessUrl { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        [JsonPropertyName("clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        [JsonPropertyName("clientSecret")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the grant type.
        /// </summary>
        [JsonPropertyName("grantType")]
        public string GrantType { get; set; }

        /// <summary>
        /// Gets or sets the issuer.
        /// </summary>
        [JsonPropertyName("issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Gets or sets the aliases.
        /// </summary>
        [JsonPropertyName("aliases")]
        public string Aliases { get; set; }

        /// <summary>
        /// Gets or sets the rc certificate data.
        /// </summary>
        [JsonPropertyName("rcCertificateData")]
        public string RcCertificateData { get; set; }

        /// <summary>
        /// Gets or sets the rc key data.
        /// </summary>
        [JsonPropertyName("rcKeyData")]
        public string RcKeyData { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl version.
        /// </summary>
        [JsonPropertyName("mcVersion")]
        public string McVersion { get; set; }

        /// <summary>
        /// Gets or sets the database server.
        /// </summary>
        [JsonPropertyName("dbServer")]
        public string DbServer { get; set; }

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        [JsonPropertyName("dbName")]
        public string DbName { get; set; }

        /// <summary>
        /// Gets or sets the database user.
        /// </summary>
        [JsonPropertyName("dbUser")]
        public string DbUser { get; set; }

        /// <summary>
        /// Gets or sets the database password.
        /// </summary>
        [JsonPropertyName("dbPwd")]
        public string DbPwd { get; set; }

        /// <summary>
        /// Gets or sets the license start date.
        /// </summary>
        [JsonPropertyName("licenseStartDate")]
        public string LicenseStartDate { get; set; }

        /// <summary>
        /// Gets or sets the license end date.
        /// </summary>
        [JsonPropertyName("licenseEndDate")]
        public string LicenseEndDate { get; set; }

        /// <summary>
        /// Gets or sets the mc registration code.
        /// </summary>
        [JsonPropertyName("mcRegistrationCode")]
        public string McRegistrationCode { get; set; }
    }
}
