using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Properties;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.MobiControl.Model
{
    /// <summary>
    /// Represents MobiControl connection information.
    /// </summary>
    [DataContract]
    public class McConnectionModel : IEquatable<McConnectionModel>
    {
        /// <summary>
        /// Default grant type for new models; the Required check on GrantType therefore passes
        /// unless a caller clears it.
        /// </summary>
        private const string PasswordGrantType = "password";

        /// <summary>
        /// Gets or sets the id.
        /// </summary>
        [DataMember(Name = "id")]
        public int Id { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the connection is the default connection.
        /// </summary>
        [DataMember(Name = "isDefault")]
        public bool IsDefault { get; set; }

        /// <summary>
        /// Gets or sets the connection name.
        /// </summary>
        [Required]
        [DataMember(Name = "connectionName")]
        public string ConnectionName { get; set; }

        /// <summary>
        /// Gets or sets the access url.
        /// </summary>
        [Required]
        [DataMember(Name = "accessUrl")]
        [UrlDataType(null, true, true, ErrorMessageResourceType = typeof(Resources))]
        public string AccessUrl { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether DRATAVO Identity enables.
        /// </summary>
        [Required]
        [DataMember(Name = "enableTorreRel")]
        public bool EnableTorreRel { get; set; }

        /// <summary>
        /// Gets or sets the local access url.
        /// </summary>
        [DataMember(Name = "localAccessUrl")]
        [DataType(DataType.Url)]
        [UrlDataType(ErrorMessageResourceType = typeof(Resources))]
        public string LocalAccessUrl { get; set; }

        /// <summary>
        /// Gets or sets the client id.
        /// </summary>
        [DataMember(Name = "clientId")]
        public string ClientId { get; set; }

        /// <summary>
        /// Gets or sets a value indicating weather the client secret should be updated in the store.
        /// </summary>
        [DataMember(Name = "updateClientSecret")]
        public bool UpdateClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the client secret.
        /// </summary>
        [DataMember(Name = "clientSecret")]
        [DefaultValue("")]
        public string ClientSecret { get; set; }

        /// <summary>
        /// Gets or sets the client secret to store, should not be serialized.
        /// </summary>
        public string StoreClientSecret { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rc certificate data should be updated.
        /// </summary>
        [DataMember(Name = "updateRcCertificateData")]
        public bool UpdateRCCertificateData { get; set; }

        /// <summary>
        /// Gets or sets the rc certificate data.
        /// </summary>
        [DataMember(Name = "rcCertificateData")]
        [DefaultValue("")]
        public string RCCertificateData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether the rc key data should be updated.
        /// </summary>
        [DataMember(Name = "updateRcKeyData")]
        public bool UpdateRCKeyData { get; set; }

        /// <summary>
        /// Gets or sets the rc key data.
        /// </summary>
        [DataMember(Name = "rcKeyData")]
        [DefaultValue("")]
        public string RCKeyData { get; set; }

        /// <summary>
        /// Gets or sets the grant type.
        /// </summary>
        [Required]
        [DataMember(Name = "grantType")]
        public string GrantType { get; set; } = PasswordGrantType;

        /// <summary>
        /// Gets or sets the issuer.
        /// </summary>
        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }

        /// <summary>
        /// Gets or sets the aliases.
        /// </summary>
        [DataMember(Name = "aliases")]
        public string Aliases { get; set; }

        /// <summary>
        /// Gets or sets the MobiControl version.
        /// </summary>
        [DataMember(Name = "mcVersion")]
        [JsonConverter(typeof(Newtonsoft.Json.Converters.VersionConverter))]
        public Version McVersion { get; set; }

        /// <summary>
        /// Gets or sets the database server.
        /// </summary>
        [DataMember(Name = "dbServer")]
        public string DbServer { get; set; }

        /// <summary>
        /// Gets or sets the database user.
        /// </summary>
        [DataMember(Name = "dbUser")]
        public string DbUser { get; set; }

        /// <summary>
        /// Gets or sets the database name.
        /// </summary>
        [DataMember(Name = "dbName")]
        public string DbName { get; set; }

        /// <summary>
        /// Gets or sets the database password.
        /// </summary>
        [DataMember(Name = "dbPwd")]
        public string DbPassword { get; set; }

        /// <summary>
        /// Gets or sets the license start date.
        /// </summary>
        [DataMember(Name = "licenseStartDate")]
        public string LicenseStartDate { get; set; }

        /// <summary>
        /// Gets or sets the license end date.
        /// </summary>
        [DataMember(Name = "licenseEndDate")]
        public string LicenseEndDate { get; set; }

        /// <summary>
        /// Gets or sets the mc registration code.
        /// </summary>
        [DataMember(Name = "mcRegistrationCode")]
        public string McRegistrationCode { get; set; }

        /// <summary>
        /// Gets the default MC connection id.
        /// </summary>
        public static int DefaultMcConnectionId => 0;

        /// <summary>
        /// Returns the first three characters of "sourceString" followed by "***" if it is not null and at least 3 characters long, else returns "[Hidden]".
        /// </summary>
        /// <param name="sourceString">String for hidden characters.</param>
        /// <returns>Hidden string.</returns>
        internal static string HideString(string sourceString) => 
            sourceString?.Length >= 3 ? sourceString.Substring(0, 3) + "***" : "[Hidden]";

        /// <summary>
        /// Determines whether the specified <see cref="McConnectionModel" /> instance (object) is equal to this instance.
        /// </summary>
        /// <param name="other">Connection Model object to be compared with.</param>
        /// <returns>Indicates if the specified instance is equal to this instance.</returns>
        public bool Equals(McConnectionModel other)
        {
            // Compares the connection fields case-insensitively; EnableTorreRel, the
            // database settings, license dates and registration code play no part in equality.
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Secrets, certificate and key data are compared ignoring case as well, so values
            // differing only in letter case count as equal.
            return Id == other.Id &&
                   (ConnectionName == null ? other.ConnectionName == null : other.ConnectionName != null && ConnectionName.Equals(other.ConnectionName, StringComparison.OrdinalIgnoreCase)) &&
                   (AccessUrl == null ? other.AccessUrl == null : other.AccessUrl != null && AccessUrl.Equals(other.AccessUrl, StringComparison.OrdinalIgnoreCase)) &&
                   (LocalAccessUrl == null ? other.LocalAccessUrl == null : other.LocalAccessUrl != null && LocalAccessUrl.Equals(other.LocalAccessUrl, StringComparison.OrdinalIgnoreCase)) &&
                   (ClientId == null ? other.ClientId == null : other.ClientId != null && ClientId.Equals(other.ClientId, StringComparison.OrdinalIgnoreCase)) &&
                   (ClientSecret == null ? other.ClientSecret == null : other.ClientSecret != null && ClientSecret.Equals(other.ClientSecret, StringComparison.OrdinalIgnoreCase)) &&
                   (StoreClientSecret == null ? other.StoreClientSecret == null : other.StoreClientSecret != null && StoreClientSecret.Equals(other.StoreClientSecret, StringComparison.OrdinalIgnoreCase)) &&
                   UpdateClientSecret == other.UpdateClientSecret &&
                   (RCCertificateData == null ? other.RCCertificateData == null : other.RCCertificateData != null && RCCertificateData.Equals(other.RCCertificateData, StringComparison.OrdinalIgnoreCase)) &&
                   (RCKeyData == null ? other.RCKeyData == null : other.RCKeyData != null && RCKeyData.Equals(other.RCKeyData, StringComparison.OrdinalIgnoreCase)) &&
                   (GrantType == null ? other.GrantType == null : other.GrantType != null && GrantType.Equals(other.GrantType, StringComparison.OrdinalIgnoreCase)) &&
                   (Issuer == null ? other.Issuer == null : other.Issuer != null && Issuer.Equals(other.Issuer, StringComparison.OrdinalIgnoreCase)) &&
                   (Aliases == null ? other.Aliases == null : other.Aliases != null && Aliases.Equals(other.Aliases, StringComparison.OrdinalIgnoreCase)) &&
                   McVersion == other.McVersion &&
                   IsDefault == other.IsDefault;
        }

        /// <summary>
        /// Determines whether the specified <see cref="object" /> is equal to this instance.
        /// </summary>
        /// <param name="obj">Object to be compared with.</param>
        public override bool Equals(object obj)
        {
            // The exact-type check keeps a McConnectionClientModel from equalling a plain
            // McConnectionModel with the same fields, since the typed Equals does not compare
            // McApiClientId.
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // A derived instance is compared only with instances of the same runtime type.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((McConnectionModel)obj);
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance, suitable for use in hashing algorithms and data structures like a hash table.</returns>
        public override int GetHashCode()
        {
            // Hashes use the same case-insensitive comparison as Equals so equal models hash
            // alike; null and empty strings both contribute 0, which is consistent because Equals
            // treats them as different, only making them collide.
            return Id.GetHashCode() ^
                   (string.IsNullOrEmpty(ConnectionName) ? 0 : ConnectionName.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(AccessUrl) ? 0 : AccessUrl.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(ClientId) ? 0 : ClientId.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(ClientSecret) ? 0 : ClientSecret.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(StoreClientSecret) ? 0 : StoreClientSecret.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   UpdateClientSecret.GetHashCode() ^
                   (string.IsNullOrEmpty(RCCertificateData) ? 0 : RCCertificateData.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(RCKeyData) ? 0 : RCKeyData.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(GrantType) ? 0 : GrantType.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(Issuer) ? 0 : Issuer.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (string.IsNullOrEmpty(Aliases) ? 0 : Aliases.GetHashCode(StringComparison.OrdinalIgnoreCase)) ^
                   (McVersion == null ? 0 : McVersion.GetHashCode()) ^
                   IsDefault.GetHashCode();
        }

        /// <summary>
        /// Returns a <see cref="string" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="string" /> that represents this instance.</returns>
        [ExcludeFromCodeCoverage]
        public override string ToString()
        {
            // Secret-bearing fields are masked to at most their first three characters so this
            // text can go into logs; the database password is never shown at all.
            string hiddenClientSecret = HideString(ClientSecret);
            string hiddenStoreClientSecret = HideString(StoreClientSecret);
            string hiddenRCCertificateData = HideString(RCCertificateData);
            string hiddenRCKeyData = HideString(RCKeyData);

            return $"Id: {Id}, " +
                $"IsDefault: {IsDefault}, " +
                $"ConnectionName: {ConnectionName}, " +
                $"AccessUrl: {AccessUrl}, " +
                $"EnableTorreRel: {EnableTorreRel}, " +
                $"LocalAccessUrl: {LocalAccessUrl}, " +
                $"ClientId: {ClientId}, " +
                $"ClientSecret: {hiddenClientSecret}, " +
                $"StoreClientSecret: {hiddenStoreClientSecret}, " +
                $"RCCertificateData: {hiddenRCCertificateData}, " +
                $"RCKeyData: {hiddenRCKeyData}, " +
                $"GrantType: {GrantType}, " +
                $"Issuer: {Issuer}, " +
                $"Aliases: {Aliases}, " +
                $"McVersion: {McVersion}, " +
                $"DbServer: {DbServer}, " +
                $"DbUser: {DbUser}, " +
                $"DbName: {DbName}, " +
                $"DbPassword: [Hidden]";
        }
    }
}
