/*
 * Builds the claim list for access tokens by taking the claims produced by the base
 * DefaultClaimsService and appending selected claims copied straight from the signed-in subject.
 * Claims are picked by type: those listed in HelpDeskClaims.ClaimTypes, and those whose type
 * starts, ignoring case, with MobiControl, MC, DorriRoSession, AssumeRole or the
 * specification-defined prefix. The base service gets the same profile service and logger. The
 * override keeps every claim the base returns and only adds to them.
 */
using Dratavo.IdentityServer4.Models;
using Dratavo.IdentityServer4.Services;
using Dratavo.IdentityServer4.Validation;
using Dratavo.DorriRo.Framework.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    /// <summary>
    /// Custom claim service for adding additional profile claims to the access token
    /// </summary>
    public class ClaimsService : DefaultClaimsService
    {
        /// <summary>
        /// The specification defined claim prefix
        /// </summary>
        public const string SpecificationDefinedClaimPrefix = "http://schemas.xmlsoap.org/ws/2005/05/identity/claims";

        /// <summary>
        /// Initializes a new instance of the <see cref="ClaimsService"/> class.
        /// </summary>
        /// <param name="profile">The profile.</param>
        /// <param name="logger">The logger.</param>
        /// <exception cref="ArgumentNullException">
        /// profile
        /// or
        /// logger
        /// </exception>
        public ClaimsService(IProfileService profile, Microsoft.Extensions.Logging.ILogger<DefaultClaimsService> logger) : base(profile, logger)
        {
            _ = profile ?? throw new ArgumentNullException(nameof(profile));
            _ = logger ?? throw new ArgumentNullException(nameof(logger));
        }

        /// <summary>
        /// Returns claims for an access token
        /// </summary>
        /// <param name="subject"></param>
        /// <param name="resourceResult"></param>
        /// <param name="request"></param>
        /// <returns></returns>
        public async override Task<IEnumerable<Claim>> GetAccessTokenClaimsAsync(ClaimsPrincipal subject, ResourceValidationResult resourceResult, ValidatedRequest request)
        {
            if (subject == null)
            {
                throw new ArgumentNullException(nameof(subject));
            }

            // The base result is copied into a new list so the subject claims can be appended
            // after the standard ones.
            IEnumerable<Claim> standardClaims = await base.GetAccessTokenClaimsAsync(subject, resourceResult, request);

            var claims = new List<Claim>(standardClaims);

            if (subject != null)
            {
                // Each query below is deferred and only runs when its AddRange enumerates it. A
                // claim matching more than one filter is added once per match, and nothing is
                // de-duplicated against the base claims.
                var helpDeskClaims = from claim in subject.Claims
                               where HelpDeskClaims.ClaimTypes.Contains(claim.Type)
                               select claim;

                // Prefix tests use OrdinalIgnoreCase, so for example a claim type mcUserId matches
                // the MC prefix.
                var mcClaims = from claim in subject.Claims
                               where claim.Type.StartsWith("MobiControl", StringComparison.OrdinalIgnoreCase)
                               || claim.Type.StartsWith("MC", StringComparison.OrdinalIgnoreCase)
                               select claim;

                var dorriroSessionClaims = from claim in subject.Claims
                                          where claim.Type.StartsWith("DorriRoSession", StringComparison.OrdinalIgnoreCase)
                                          select claim;

                var specificationDefinedClaims = from claim in subject.Claims
                                                 where claim.Type.StartsWith(SpecificationDefinedClaimPrefix, StringComparison.OrdinalIgnoreCase)
                                                 select claim;

                var assumeRoleClaims = from claim in subject.Claims
                                       where claim.Type.StartsWith("AssumeRole", StringComparison.OrdinalIgnoreCase)
                                       select claim;

                // Claims are appended in this order: help-desk, MC, specification-defined,
                // session, then assume-role. This differs from the order in which the queries are
                // declared.
                claims.AddRange(helpDeskClaims);

                claims.AddRange(mcClaims);

                claims.AddRange(specificationDefinedClaims);

                claims.AddRange(dorriroSessionClaims);

                claims.AddRange(assumeRoleClaims);
            }

            return claims
;        }
    }
}
