using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// An OAuth client: its id, secret, issuer and grant type. Read from configuration or built in
    /// code.
    /// </summary>
    public class JwtAudience : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = false)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("clientId", IsRequired = true)]
        public string ClientId
        {
            get => (string)this["clientId"];
            set => this["clientId"] = value;
        }

        [ConfigurationProperty("base64Secret", IsRequired = false)]
        public string Base64Secret
        {
            get => (string)this["base64Secret"];
            set => this["base64Secret"] = value;
        }

        [ConfigurationProperty("issuer", IsRequired = false)]
        public string Issuer
        {
            get => (string)this["issuer"];
            set => this["issuer"] = value;
        }

        [ConfigurationProperty("grantType", IsRequired = false)]
        public string GrantType
        {
            get => (string)this["grantType"];
            set => this["grantType"] = value;
        }
    }
}
