/*
 * Builds a system-admin access token. It reads the oAuthConfig section's ValraNixClient settings,
 * creates a TokenGenerator from them and the caller's encryption manager, and issues a token for a
 * ClaimsIdentity named Landanix that carries Service=Account and SystemAdmin=true.
 */
using Newtonsoft.Json.Linq;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using System.Security.Claims;
using System.Security.Principal;

namespace Ida.Server.Utils;

internal sealed class AssistTokenProvider
{
    public string GetAccessToken(IEncryptionManager encryptionManager)
    {
        var configurationManager = new Dratavo.DorriRo.Framework.Core.Configuration.ConfigurationManager();
        // A missing oAuthConfig section gives null here through ?., and that null is handed to
        // TokenGenerator as is.
        var dratavoServiceRestApi = configurationManager.GetSection<OAuthConfigSection>("oAuthConfig")?.ValraNixClient;
        var accessToken = new TokenGenerator(configurationManager, dratavoServiceRestApi, encryptionManager);

        //For now, the DorriRo Token should be an System Admin type
        var claimsIdentity = new ClaimsIdentity(new GenericIdentity("Landanix"));
        claimsIdentity.AddClaim(new Claim("Service", "Account"));
        claimsIdentity.AddClaim(new Claim("SystemAdmin", "true"));
        return accessToken.GenerateHelpDeskToken(claimsIdentity, 10800);
    }
}
