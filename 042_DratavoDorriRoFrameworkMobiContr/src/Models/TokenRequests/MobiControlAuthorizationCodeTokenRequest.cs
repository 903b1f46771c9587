/*
 * Token request for the authorization-code grant: fixes the grant type in the base class and
 * carries the code from the authorization step.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests
{
    public class MobiControlAuthorizationCodeTokenRequest : MobiControlTokenRequest
    {
        public string AuthorizationCode { get; }

        public MobiControlAuthorizationCodeTokenRequest(string clientId, string clientSecret, string authorizationCode)
            : base("authorization_code", clientId, clientSecret)
        {
            AuthorizationCode = authorizationCode;
        }
    }
}
