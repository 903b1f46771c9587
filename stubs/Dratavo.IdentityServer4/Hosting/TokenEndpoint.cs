// Stand-in for Dratavo.IdentityServer4's token endpoint (the maker's IdentityServer4 fork, which no registry serves):
// the resource owner password grant and the refresh token grant. The client must exist and allow the grant (and
// match its secret when it requires one); the registered IResourceOwnerPasswordValidator checks the user; the
// access token is a JWT signed with the ISigningCredentialStore's credentials; with "offline_access" a refresh
// token is issued, kept in memory for the client's sliding refresh lifetime. Other grants answer "unsupported_grant_type".
using System;
using System.Collections.Generic;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Configuration;
using Dratavo.IdentityServer4.Services;
using Dratavo.IdentityServer4.Stores;
using Dratavo.IdentityServer4.Validation;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Dratavo.IdentityServer4.Hosting
{
    public class TokenEndpoint : IEndpointHandler
    {
        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, (string ClientId, System.Security.Claims.ClaimsPrincipal Subject, string[] Scopes, DateTime Expiry)> RefreshTokens = new();

        public async Task<IEndpointResult> ProcessAsync(HttpContext context)
        {
            if (!HttpMethods.IsPost(context.Request.Method) || !context.Request.HasFormContentType)
            {
                return new TokenResult(400, new { error = "invalid_request" });
            }

            var services = context.RequestServices;
            var form = await context.Request.ReadFormAsync();
            var client = string.IsNullOrEmpty(form["client_id"]) ? null : await services.GetRequiredService<IClientStore>().FindClientByIdAsync(form["client_id"]);
            if (client?.ClientId == null || !client.Enabled || (client.RequireClientSecret && !SecretMatches(client, form["client_secret"])))
            {
                return new TokenResult(400, new { error = "invalid_client" });
            }

            string grantType = form["grant_type"];
            var scopes = ((string)form["scope"] ?? string.Empty).Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var request = new ValidatedRequest { Client = client, ClientId = client.ClientId, GrantType = grantType };
            if (grantType == "refresh_token")
            {
                if (!RefreshTokens.TryRemove((string)form["refresh_token"] ?? string.Empty, out var grant) || grant.ClientId != client.ClientId || grant.Expiry < DateTime.UtcNow)
                {
                    return new TokenResult(400, new { error = "invalid_grant" });
                }

                request.Subject = grant.Subject;
                scopes = scopes.Length == 0 ? grant.Scopes : scopes.Where(grant.Scopes.Contains).ToArray();
            }
            else if (grantType != "password")
            {
                return new TokenResult(400, new { error = "unsupported_grant_type" });
            }
            else if (!client.AllowedGrantTypes.Contains(grantType))
            {
                return new TokenResult(400, new { error = "unauthorized_client" });
            }
            else if (scopes.Any(scope => !client.AllowedScopes.Contains(scope)))
            {
                return new TokenResult(400, new { error = "invalid_scope" });
            }
            else
            {
                var validator = services.GetService<IResourceOwnerPasswordValidator>();
                var validation = new ResourceOwnerPasswordValidationContext { UserName = form["username"], Password = form["password"], Request = request };
                if (validator == null)
                {
                    return new TokenResult(400, new { error = "unsupported_grant_type" });
                }

                await validator.ValidateAsync(validation);
                if (validation.Result.IsError)
                {
                    return new TokenResult(400, new { error = validation.Result.Error, error_description = validation.Result.ErrorDescription });
                }

                request.Subject = validation.Result.Subject;
            }

            string refreshToken = null;
            if (client.AllowOfflineAccess && scopes.Contains("offline_access"))
            {
                refreshToken = Convert.ToHexString(RandomNumberGenerator.GetBytes(32));
                RefreshTokens[refreshToken] = (client.ClientId, request.Subject, scopes, DateTime.UtcNow.AddSeconds(client.SlidingRefreshTokenLifetime));
            }
            var claims = await services.GetRequiredService<IClaimsService>().GetAccessTokenClaimsAsync(
                request.Subject, new ResourceValidationResult { ScopeValues = scopes }, request);
            var credentials = await services.GetRequiredService<ISigningCredentialStore>().GetSigningCredentialsAsync();
            var issuer = services.GetRequiredService<IdentityServerOptions>().IssuerUri ?? $"{context.Request.Scheme}://{context.Request.Host}";
            var now = DateTime.UtcNow;
            var token = new JwtSecurityToken(issuer, null, claims, now, now.AddSeconds(client.AccessTokenLifetime), credentials);
            return new TokenResult(200, new
            {
                access_token = new JwtSecurityTokenHandler().WriteToken(token),
                expires_in = client.AccessTokenLifetime,
                token_type = "Bearer",
                refresh_token = refreshToken,
                scope = string.Join(' ', scopes)
            });
        }

        private static bool SecretMatches(Models.Client client, string secret)
        {
            if (string.IsNullOrEmpty(secret))
            {
                return false;
            }

            var hash = Models.HashExtensions.Sha256(secret);
            return client.ClientSecrets.Any(s => s.Value == hash && (s.Expiration == null || s.Expiration > DateTime.UtcNow));
        }

        private class TokenResult : IEndpointResult
        {
            private readonly int _status;
            private readonly object _body;

            public TokenResult(int status, object body)
            {
                _status = status;
                _body = body;
            }

            public async Task ExecuteAsync(HttpContext context)
            {
                context.Response.StatusCode = _status;
                context.Response.Headers.CacheControl = "no-store";
                context.Response.ContentType = "application/json; charset=UTF-8";
                await context.Response.WriteAsync(JsonSerializer.Serialize(_body));
            }
        }
    }
}
