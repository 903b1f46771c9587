using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The "oAuthConfig" section:
    /// <code>
    /// &lt;oAuthConfig&gt;
    ///   &lt;valraNixProvider tokenExpireTimeInSeconds="..." refreshTokenExpireTimeInSeconds="..." mcTokenGraceIntervalInSeconds="..." authorizeEndPointUri="..." /&gt;
    ///   &lt;valraNixClient clientId="..." base64Secret="..." issuer="..." /&gt;
    ///   &lt;mobiControlClient clientId="..." base64Secret="..." /&gt;
    /// &lt;/oAuthConfig&gt;
    /// </code>
    /// </summary>
    public class OAuthConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("valraNixProvider", IsRequired = true)]
        public OAuthProviderConfigElement ValraNixProvider
        {
            get => (OAuthProviderConfigElement)this["valraNixProvider"];
            set => this["valraNixProvider"] = value;
        }

        /// <summary>
        /// The product's local API client.
        /// </summary>
        [ConfigurationProperty("valraNixClient", IsRequired = true)]
        public JwtAudience ValraNixClient
        {
            get => (JwtAudience)this["valraNixClient"];
            set => this["valraNixClient"] = value;
        }

        /// <summary>
        /// Client used against the default management server when its connection is overridden.
        /// </summary>
        [ConfigurationProperty("mobiControlClient", IsRequired = false)]
        public JwtAudience MobiControlClient
        {
            get => (JwtAudience)this["mobiControlClient"];
            set => this["mobiControlClient"] = value;
        }
    }
}
