using System;
using System.Runtime.Serialization;

using ComponentModel = System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// The issuer that tokens of the API clients carry; read from the system settings.
    /// </summary>
    [DataContract]
    public class ApiClientConfig
    {
        [ComponentModel.DefaultValue("ValraNix")]
        [ConfigurationSetting("ApiClient.Issuer")]
        [DataMember(Name = "issuer")]
        public string Issuer { get; set; }
    }

    public static class ApiClientJwtExtensions
    {
        /// <summary>
        /// The JWT audience of an API client: its id and secret, with the configured issuer.
        /// </summary>
        public static JwtAudience ToJwtAudience(this ApiClientModel apiClient, ApiClientConfig apiClientConfig)
        {
            if (apiClient == null)
            {
                throw new ArgumentNullException(nameof(apiClient));
            }

            return new JwtAudience
            {
                Name = apiClient.Name,
                ClientId = apiClient.ClientId,
                Base64Secret = apiClient.ClientSecret,
                Issuer = apiClientConfig?.Issuer,
                GrantType = apiClient.AllowedGrantTypes.ToString()
            };
        }
    }
}
