using Newtonsoft.Json;

namespace Dratavo.DorriRo.ExternalIncident.Implementation.ServiceNow.Models
{
    /// <summary>
    /// Represents a successful OAuth token response from ServiceNow.
    /// </summary>
    internal record OAuthTokenResponse
    {
        /// <summary>
        /// Gets or sets the OAuth access token.
        /// </summary>
        [JsonProperty("access_token", Required = Required.Always)]
        public string AccessToken { get; set; } = "";

        /// <summary>
        /// Gets or sets OAuth token scope.
        /// </summary>
        [JsonProperty("scope", Required = Required.Always)]
        public string Scope { get; set; } = "";

        /// <summary>
        /// Gets or sets OAuth token type.
        /// </summary>
        [JsonProperty("token_type", Required = Required.Always)]
        public string TokenType { get; set; } = "";

        /// <summary>
        /// Gets or sets OAuth token expiry time.
        /// </summary>
        [JsonProperty("expires_in", Required = Required.Always)]
        public string ExpiresIn { get; set; } = "";
    }
}
