using System.Text.Json.Serialization;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Responses
{
    /// <summary>
    /// Token response from the refresh call. As a readonly struct, a missing field stays at its
    /// default: null strings and ExpiresIn of zero, which is the lifetime in seconds rather than a
    /// time of day.
    /// </summary>
    internal readonly struct ArubaToken
    {
        /// <summary>
        /// The Access Token for the Aruba Account to Perpetuate Requests
        /// </summary>
        [JsonPropertyName("access_token")]
        public string AccessToken { get; init; }

        /// <summary>
        /// Token to requests new access tokens after they have expired
        /// </summary>
        [JsonPropertyName("refresh_token")]
        public string RefreshToken { get; init; }

        /// <summary>
        /// Type of token
        /// </summary>
        [JsonPropertyName("token_type")]
        public string Type { get; init; }

        /// <summary>
        /// Time when the Access Token will expire 
        /// </summary>
        [JsonPropertyName("expires_in")]
        public int ExpiresIn { get; init; }
    }
}
