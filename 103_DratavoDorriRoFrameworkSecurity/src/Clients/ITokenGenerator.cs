using System.Security.Claims;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <summary>
    /// Issues the back end's own bearer tokens for an identity, and reads an identity back from one.
    /// </summary>
    public interface ITokenGenerator
    {
        string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] claims);

        string GenerateHelpDeskToken(ClaimsIdentity identity, int seconds, params Claim[] claims);

        ClaimsIdentity GetIdentityFromToken(string token);
    }
}
