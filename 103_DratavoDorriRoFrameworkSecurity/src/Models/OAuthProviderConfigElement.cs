using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Settings of the product's own OAuth provider. Times are in seconds.
    /// </summary>
    public class OAuthProviderConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("authorizeEndPointUri", IsRequired = false)]
        public string AuthorizeEndPointUri
        {
            get => (string)this["authorizeEndPointUri"];
            set => this["authorizeEndPointUri"] = value;
        }

        [ConfigurationProperty("tokenExpireTimeInSeconds", IsRequired = true)]
        public int TokenExpireTimeInSeconds
        {
            get => (int)this["tokenExpireTimeInSeconds"];
            set => this["tokenExpireTimeInSeconds"] = value;
        }

        /// <summary>
        /// Also the lifetime of a user session.
        /// </summary>
        [ConfigurationProperty("refreshTokenExpireTimeInSeconds", IsRequired = true)]
        public int RefreshTokenExpireTimeInSeconds
        {
            get => (int)this["refreshTokenExpireTimeInSeconds"];
            set => this["refreshTokenExpireTimeInSeconds"] = value;
        }

        /// <summary>
        /// How long before expiry a management-server token is renewed.
        /// </summary>
        [ConfigurationProperty("mcTokenGraceIntervalInSeconds", IsRequired = true)]
        public int McTokenGraceIntervalInSeconds
        {
            get => (int)this["mcTokenGraceIntervalInSeconds"];
            set => this["mcTokenGraceIntervalInSeconds"] = value;
        }
    }
}
