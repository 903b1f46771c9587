using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Requests
{
    /// <summary>
    /// Request To Retreive a Token Refresh
    /// </summary>
    public class TokenRequest
    {
        /// <summary>
        /// Client I.d.
        /// </summary>
        [JsonPropertyName("client_id")]
        public string ClientId { get; set; } = string.Empty;

        /// <summary>
        /// Client Secret
        /// </summary>
        [JsonPropertyName("client_secret")]
        public string ClientSecret { get;set; } = string.Empty;

        /// <summary>
        /// Grant Type
        /// </summary>
        [JsonPropertyName("grant_type")]
        public string GrantType { get; set; } = "refresh_token";

        /// <summary>
        /// Refresh Token
        /// </summary>
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; set; } = string.Empty;
    }
}
