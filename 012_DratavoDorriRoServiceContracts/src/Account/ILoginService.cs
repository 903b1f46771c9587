using System.Net;
using Microsoft.AspNetCore.Http;

namespace Dratavo.DorriRo.Service.Contracts.Account;

/// <summary>
/// Signs users in and out: with a password, a device-server code or signed URI (assume-role),
/// or a code of this server's token endpoint; and gives the login redirects.
/// </summary>
public interface ILoginService
{
    Task<string> GetLoginRedirect(HttpContext context);

    Task<string> SignOut(HttpContext context, string externalClientId = null);

    Task<long?> SignInWithPassword(HttpContext context);

    Task<long?> RefreshLogin(HttpContext context);

    Task<string> SignInWithSignedUriExchange(HttpContext context);

    Task<string> SignInWithMobiControlCode(HttpContext context);

    string GetXbrLoginRedirect(HttpContext context, string returnUrl = null);

    Task<string> SignInXbrWithDorriRoCode(HttpContext context, string clientId);

    Task<string> GetCrossSystemAuthorizeEndpoint(HttpRequest request, HttpStatusCode code = HttpStatusCode.Unauthorized);

    Task<string> GetCrossSystemAuthorizeEndpointFromClientId(string xClientId, HttpStatusCode code = HttpStatusCode.Unauthorized);
}
