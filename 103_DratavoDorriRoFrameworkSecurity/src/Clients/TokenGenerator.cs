using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using Microsoft.AspNetCore.Authentication;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Security.Formats;
using Dratavo.DorriRo.Framework.Security.Models;
using Unity;

namespace Dratavo.DorriRo.Framework.Security.Clients
{
    /// <summary>
    /// Signs tokens for the default API client with <see cref="CustomJwtFormat"/>; without a lifetime a token
    /// lives as long as the provider's tokens (oAuthConfig/valraNixProvider tokenExpireTimeInSeconds).
    /// </summary>
    public class TokenGenerator : ITokenGenerator
    {
        public TokenGenerator(IConfigurationManager configurationManager,
            [Dependency("DefaultApiClient")] JwtAudience audience, IEncryptionManager encryptionManager)
        {
            ConfigurationManager = configurationManager ?? throw new ArgumentNullException(nameof(configurationManager));
            Audience = audience ?? throw new ArgumentNullException(nameof(audience));
            Format = new CustomJwtFormat(audience, encryptionManager);
        }

        private IConfigurationManager ConfigurationManager { get; }

        private JwtAudience Audience { get; }

        private CustomJwtFormat Format { get; }

        public string GenerateHelpDeskToken(ClaimsIdentity identity, params Claim[] claims)
        {
            var seconds = ConfigurationManager.GetSection<OAuthConfigSection>("oAuthConfig").ValraNixProvider.TokenExpireTimeInSeconds;
            return GenerateHelpDeskToken(identity, seconds, claims);
        }

        public string GenerateHelpDeskToken(ClaimsIdentity identity, int seconds, params Claim[] claims)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            var tokenIdentity = new ClaimsIdentity(identity.Claims.Concat(claims ?? Array.Empty<Claim>()), identity.AuthenticationType ?? "Bearer");
            var now = DateTimeOffset.UtcNow;
            var properties = new AuthenticationProperties(new Dictionary<string, string> { [CustomJwtFormat.AudiencePropertyKey] = Audience.ClientId })
            {
                IssuedUtc = now,
                ExpiresUtc = now.AddSeconds(seconds)
            };

            return Format.Protect(new AuthenticationTicket(new ClaimsPrincipal(tokenIdentity), properties, "Bearer"));
        }

        public ClaimsIdentity GetIdentityFromToken(string token)
        {
            return (ClaimsIdentity)Format.Unprotect(token).Principal.Identity;
        }
    }
}
