// Stand-in for Dratavo.IdentityServer4's claims services (the maker's IdentityServer4 fork, which no registry serves):
// the claims an access token carries: the subject, the client and the scopes.
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Dratavo.IdentityServer4.Validation;
using Microsoft.Extensions.Logging;

namespace Dratavo.IdentityServer4.Services
{
    public interface IProfileService
    {
        Task<bool> IsActiveAsync(ClaimsPrincipal subject);
    }

    /// <summary>Every subject is active.</summary>
    public class DefaultProfileService : IProfileService
    {
        public Task<bool> IsActiveAsync(ClaimsPrincipal subject) => Task.FromResult(true);
    }

    public interface IClaimsService
    {
        Task<IEnumerable<Claim>> GetAccessTokenClaimsAsync(ClaimsPrincipal subject, ResourceValidationResult resourceResult, ValidatedRequest request);
    }

    public class DefaultClaimsService : IClaimsService
    {
        protected readonly IProfileService Profile;
        protected readonly ILogger Logger;

        public DefaultClaimsService(IProfileService profile, ILogger<DefaultClaimsService> logger)
        {
            Profile = profile;
            Logger = logger;
        }

        public virtual Task<IEnumerable<Claim>> GetAccessTokenClaimsAsync(ClaimsPrincipal subject, ResourceValidationResult resourceResult, ValidatedRequest request)
        {
            var claims = new List<Claim> { new Claim("client_id", request.ClientId ?? request.Client?.ClientId) };
            claims.AddRange(subject?.Claims.Where(c => c.Type is "sub" or "amr" or "idp" or "auth_time") ?? Enumerable.Empty<Claim>());
            claims.AddRange(resourceResult?.ScopeValues.Select(s => new Claim("scope", s)) ?? Enumerable.Empty<Claim>());
            return Task.FromResult<IEnumerable<Claim>>(claims);
        }
    }
}
