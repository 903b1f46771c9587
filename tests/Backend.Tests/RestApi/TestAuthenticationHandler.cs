using System;
using System.Collections.Generic;
using System.Security.Claims;
using System.Text.Encodings.Web;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Backend.Tests.RestApi
{
    /// <summary>
    /// Signs a request in with the claims that its scheme's options give for it, as the token server's
    /// token would carry them; a request they give none for is anonymous.
    /// </summary>
    internal sealed class TestAuthenticationHandler(IOptionsMonitor<TestAuthenticationOptions> options, ILoggerFactory logger, UrlEncoder encoder)
        : AuthenticationHandler<TestAuthenticationOptions>(options, logger, encoder)
    {
        public const string SchemeName = "Test";

        /// <summary>The user the ticket, device and Insight tests act as.</summary>
        public static readonly Guid UserId = Guid.Parse("3f1b2c4d-5e6f-4a7b-8c9d-0e1f2a3b4c5d");

        /// <summary>That user, in the workflow service's role.</summary>
        public static Claim[] WorkflowServiceUser(HttpRequest request) => [new Claim("UserId", UserId.ToString()), new Claim(ClaimTypes.Role, "WorkflowService")];

        protected override Task<AuthenticateResult> HandleAuthenticateAsync()
        {
            var claims = Options.Claims(Request);
            return Task.FromResult(claims == null
                ? AuthenticateResult.NoResult()
                : AuthenticateResult.Success(new AuthenticationTicket(new ClaimsPrincipal(new ClaimsIdentity(claims, SchemeName)), SchemeName)));
        }
    }

    internal sealed class TestAuthenticationOptions : AuthenticationSchemeOptions
    {
        public Func<HttpRequest, IEnumerable<Claim>> Claims { get; set; }
    }

    internal static class TestAuthenticationExtensions
    {
        public static AuthenticationBuilder AddTestAuthentication(this IServiceCollection services, Func<HttpRequest, IEnumerable<Claim>> claims) =>
            services.AddAuthentication(TestAuthenticationHandler.SchemeName)
                .AddScheme<TestAuthenticationOptions, TestAuthenticationHandler>(TestAuthenticationHandler.SchemeName, o => o.Claims = claims);
    }
}
