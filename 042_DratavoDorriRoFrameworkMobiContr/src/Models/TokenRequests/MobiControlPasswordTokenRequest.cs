/*
 * Password-grant token request adding user name and password to the base's grant type and client
 * credentials, all fixed at construction.
 */
namespace Dratavo.DorriRo.Framework.MobiControl.Client.Models.TokenRequests
{
    public class MobiControlPasswordTokenRequest : MobiControlTokenRequest
    {
        public string UserName { get; }

        public string Password { get; }

        public MobiControlPasswordTokenRequest(string clientId, string clientSecret, string userName, string password)
            : base("password", clientId, clientSecret)
        {
            UserName = userName;
            Password = password;
        }
    }
}
