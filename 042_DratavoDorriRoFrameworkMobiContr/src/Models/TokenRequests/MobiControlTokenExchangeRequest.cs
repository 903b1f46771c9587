/*
 * Token exchange request using a custom grant type, carrying the subject token plus resource,
 * audience and scope.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests
{
    public class MobiControlTokenExchangeRequest : MobiControlTokenRequest
    {
        public string SubjectToken { get; }

        public string Resource { get; }

        public string Audience { get; }

        public string Scope { get; }

        public string TokenType { get; }
        
        /// <summary>
        /// tokenType defaults to the standard OAuth URI for an access token, so callers pass it
        /// only when exchanging another kind of token.
        /// </summary>
        public MobiControlTokenExchangeRequest(string clientId, string clientSecret, string subjectToken, string resource, string audience, string scope,
        string tokenType = "urn:ietf:params:oauth:token-type:access_token")
            : base("dratavo_dorriro_token_exchange", clientId, clientSecret)
        {
            SubjectToken = subjectToken;
            Resource = resource;
            Audience = audience;
            Scope = scope;
            TokenType = tokenType;
        }
    }
}
