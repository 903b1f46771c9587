/*
 * Client-credentials token request that adds a scope to the base client ID and secret; no user is
 * involved.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests
{
    public class MobiControlServiceAccountTokenRequest : MobiControlTokenRequest
    {
        public string Scope { get; }

        public MobiControlServiceAccountTokenRequest(string clientId, string clientSecret, string scope)
            : base("client_credentials", clientId, clientSecret)
        {
            Scope = scope;
        }
    }
}
