/*
 * Refresh-token grant request carrying the refresh token beside the base client ID and secret, set
 * once in the constructor.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests
{
    public class MobiControlTokenRefreshRequest : MobiControlTokenRequest
    {
        public string RefreshToken { get; }

        public MobiControlTokenRefreshRequest(string clientId, string clientSecret, string refreshToken)
            : base("refresh_token", clientId, clientSecret)
        {
            RefreshToken = refreshToken;
        }
    }
}
