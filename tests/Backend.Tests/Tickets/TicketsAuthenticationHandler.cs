using System.Security.Claims;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Backend.Tests.Tickets;

/// <summary>
/// Signs every request in as the user UserId, in the workflow service's role, as the token server's token would.
/// </summary>
internal sealed class TicketsAuthenticationHandler(IOptionsMonitor<AuthenticationSchemeOptions> options, ILoggerFactory logger, UrlEncoder encoder)
    : AuthenticationHandler<AuthenticationSchemeOptions>(options, logger, encoder)
{
    public const string Scheme = "TicketsTest";

    public static readonly Guid UserId = Guid.Parse("3f1b2c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d");

    protected override Task<AuthenticateResult> HandleAuthenticateAsync()
    {
        var identity = new ClaimsIdentity([new Claim("UserId", UserId.ToString()), new Claim(ClaimTypes.Role, "WorkflowService")], Scheme);
        return Task.FromResult(AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(identity), Scheme)));
    }
}
