using System;
using System.Collections.Generic;
using System.Globalization;
using System.IdentityModel.Tokens.Jwt;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Security.Models;

namespace Dratavo.DorriRo.Framework.Security.Extensions
{
    public static class IdentityExtensions
    {
        /// <summary>
        /// Claim type names are matched exactly; the token type constant's value is spelled
        /// "MobiControTokenType" and stored claims depend on that exact string.
        /// </summary>
        public const string MobiControlAuthTokenClaimType = "MobiControlAuthToken";
        public const string MobiControlRefreshTokenClaimType = "MobiControlRefreshToken";
        public const string MobiControlTokenTypeClaimType = "MobiControTokenType";
        public const string MobiControlTokenExpiresInSecondsClaimType = "MobiControlTokenExpiresInSeconds"; 
        public const string MobiControlSessionId = "MobiControlSessionId";

        public const string DorriRoSessionId = "DorriRoSessionId";
        public const string DorriRoValidateCookie = "DorriRoValidateCookie";

        public const string MobiControlUserDomain = "MobiControlUserDomain";

        public const string MCSessionIdCookie = "MCSessionId";

        private const string MobiControlSessionCookie = "{0}={1}";


        /// <summary>
        /// Produces "MCSessionId=&lt;id&gt;" with no encoding of the id.
        /// </summary>
        public static string FormatMobiControlSessionCookie(this string mcSessionId)
        {
            return string.Format(CultureInfo.InvariantCulture, MobiControlSessionCookie, MCSessionIdCookie, mcSessionId);
        }


        /// <summary>
        ///     Determines whether this instance has session identifier claim.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns><c>true</c> if this instance has session identifier claim; otherwise, <c>false</c>.</returns>
        public static bool HasSessionIdClaim(this IIdentity identity)
        {
            var claimsIdentity = identity as ClaimsIdentity;

            return claimsIdentity?.HasClaim(claim => claim.Type == DorriRoSessionId) ?? false;
        }

        /// <summary>
        ///     Gets the user information public identifier. Assumes Identity is ClaimsIdentity 
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>Guid.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        /// <exception cref="System.InvalidCastException">User Info Public Id must be a GUID</exception>
        public static Guid GetUserInfoPublicId(this IIdentity identity)
        {
            // Throws InvalidOperationException if the claim is absent and InvalidCastException if
            // it is present but not a GUID.
            if (!Guid.TryParse(identity.GetClaimValue("UserId", true), out Guid publicId))
            {
                throw new InvalidCastException("User Info Public Id must be a GUID");
            }

            return publicId;
        }

        /// <summary>
        ///     Gets the user information public identifier. Assumes Identity is ClaimsIdentity 
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>Guid.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        public static Guid GetUserInfoPublicId(this IIdentity identity, bool required)
        {
            // When not required, both a missing claim and a non-GUID value yield Guid.Empty.
            if (!Guid.TryParse(identity.GetClaimValue("UserId", required), out Guid publicId))
            {
                return Guid.Empty;
            }

            return publicId;
        }

        /// <summary>
        ///     Determines whether [has assume role claim] [the specified identity].
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns><c>true</c> if [has assume role claim] [the specified identity]; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        public static bool HasAssumeRoleClaim(this IIdentity identity)
        {
            return !string.IsNullOrEmpty(identity.GetClaimValue("AssumeRole", false));
        }

        /// <summary>
        /// True whenever a "Service" claim exists, even with an empty value.
        /// </summary>
        public static bool IServiceIdentity(this IIdentity identity)
        {
            return identity.GetClaimValue("Service", false) != null;
        }

        public static bool HasUserInfoPublicId(this IIdentity identity)
        {
            var claimsIdentity = identity as ClaimsIdentity;

            if (claimsIdentity != null)
            {
                if (claimsIdentity.HasClaim(claim =>
                    claim.Type == "UserId"))
                {
                    // Single throws if more than one "UserId" claim is present.
                    return Guid.TryParse(claimsIdentity.Claims.Single(claim =>
                        claim.Type == "UserId").Value
                        , out Guid publicId);
                }
            }

            return false;
        }


        /// <summary>
        ///     Gets the group ids.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>IEnumerable&lt;System.Int32&gt;.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        public static IEnumerable<int> GetGroupIds(this IIdentity identity)
        {
            return identity.GetGroupIds(true);
        }

        /// <summary>
        ///     Gets the group ids.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>IEnumerable&lt;System.Int32&gt;.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        public static IEnumerable<int> GetGroupIds(this IIdentity identity, bool required)
        {
            var groupIds = Enumerable.Empty<int>();

            var groupClaimValue = identity.GetClaimValue("GroupId", required);
            if (!string.IsNullOrEmpty(groupClaimValue))
            {
                // Values are comma-separated integers, e.g. "3,7" gives 3 and 7; parsing is
                // deferred until enumeration, so a bad entry or spaces around commas throw then,
                // not here.
                groupIds = groupClaimValue.Split(',').Select(s => int.Parse(s, CultureInfo.InvariantCulture));
            }

            return groupIds;
        }

        /// <summary>
        ///     Determines whether [is system administrator].
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns><c>true</c> if [is system administrator] [the specified identity]; otherwise, <c>false</c>.</returns>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        public static bool IsSystemAdministrator(this IIdentity identity)
        {
            var isUserAdminClaimValue = identity.GetClaimValue("SystemAdmin", false);

            // Only a value parsing as boolean true counts; case is ignored by bool.TryParse, and
            // anything unparsable is false.
            return !string.IsNullOrEmpty(isUserAdminClaimValue) && bool.TryParse(isUserAdminClaimValue, out bool isUserAdmin) && isUserAdmin;
        }

        /// <summary>
        ///     Checks if the UserIdentity has role WorkflowService 
        /// </summary>
        /// <param name="identity">The Identity.</param>
        /// <returns>If contains the WorkflowService Role type</returns>
        public static bool IsWorkflowService(this IIdentity identity)
        {
            var claimsIdentity = identity as ClaimsIdentity;

            if (!(identity is ClaimsIdentity))
            {
                throw new ArgumentException("Identity must be a ClaimsIdentity to use this extension method");
            }

            // Every role claim is checked, so a WorkflowService role listed after another
            // role is detected.
            return claimsIdentity.Claims.Any(c => c.Type == ClaimTypes.Role && c.Value == "WorkflowService");
        }

        /// <summary>
        ///     Gets the request group identifier as set in the claim.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <returns>The request group id</returns>
        public static int? GetRequestGroupId(this IIdentity identity)
        {
            int? requestGroupId = null;

            var requestGroupIdClaimValue = identity.GetClaimValue("RequestGroupId", false);
            if (requestGroupIdClaimValue != null)
            {
                // An absent claim yields null, but a present non-integer value throws.
                if (!int.TryParse(requestGroupIdClaimValue, out int requestGroupIdValue))
                {
                    throw new InvalidCastException("Request group id must be an integer");
                }

                requestGroupId = requestGroupIdValue;
            }

            return requestGroupId;
        }

        public static bool TryGetDorriRoSessionId(this IIdentity identity, out Guid sessionId)
        {
            return Guid.TryParse(identity.GetClaimValue(DorriRoSessionId, false), out sessionId);
        }

        /// <summary>
        /// Throws if the claim is missing or not a GUID; use TryGetDorriRoSessionId when absence is
        /// possible.
        /// </summary>
        public static Guid GetDorriRoSessionId(this IIdentity identity)
        {
            return Guid.Parse(identity.GetClaimValue(DorriRoSessionId, false));
        }

        public static string GetMobiControlUserDomain(this IIdentity identity)
        {
            return identity.GetClaimValue(MobiControlUserDomain, false);
        }

        public static void SetMobicontrolToken(this IIdentity identity, JsonWebTokenResponse jsonWebTokenResponse)
        {
            if (jsonWebTokenResponse == null)
            {
                throw new ArgumentNullException(nameof(jsonWebTokenResponse));
            }

            identity.AddUpdateClaim(MobiControlAuthTokenClaimType, jsonWebTokenResponse.Token);
            identity.AddUpdateClaim(MobiControlRefreshTokenClaimType, jsonWebTokenResponse.RefreshToken);
            identity.AddUpdateClaim(MobiControlTokenTypeClaimType, jsonWebTokenResponse.TokenType);
            // Formats with the default thread culture, which may be null and then falls back to
            // the current culture.
            identity.AddUpdateClaim(MobiControlTokenExpiresInSecondsClaimType, jsonWebTokenResponse.ExpiresInSeconds.ToString(System.Globalization.CultureInfo.DefaultThreadCurrentCulture));
        }

        /// <summary>
        /// A null value leaves any existing claim untouched, and non-claims identities are ignored
        /// silently; only the first matching claim is replaced.
        /// </summary>
        public static void AddUpdateClaim(this IIdentity identity, string claimType, string value)
        {
            if (value != null && identity is ClaimsIdentity claimsIdentity)
            {
                var claim = claimsIdentity.Claims.FirstOrDefault(c => c.Type == claimType);
                if (claim != null)
                {
                    claimsIdentity.RemoveClaim(claim);
                }
                claimsIdentity.AddClaim(new Claim(claimType, value));
            }
        }

        /// <summary>
        /// Gets claim as string value.
        /// </summary>
        /// <param name="identity">The identity.</param>
        /// <param name="claimType">Type of the claim.</param>
        /// <param name="required">if set to <c>true</c> [required].</param>
        /// <returns>System.String.</returns>
        /// <exception cref="System.ArgumentNullException">identity</exception>
        /// <exception cref="System.ArgumentException">Identity must be a ClaimsIdentity to use this extension method;identity</exception>
        /// <exception cref="System.InvalidOperationException"></exception>
        public static string GetClaimValue(this IIdentity identity, string claimType, bool required)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }

            var claimsIdentity = identity as ClaimsIdentity;
            if (!(identity is ClaimsIdentity))
            {
                throw new ArgumentException("Identity must be a ClaimsIdentity to use this extension method");
            }

            // With duplicate claim types only the first value is returned.
            var claim = claimsIdentity.Claims.FirstOrDefault(c => c.Type == claimType);

            if (required && claim == null)
            {
                throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "User Identity Claim {0} does not exist on the Identity object", claimType));
            }

            return claim?.Value;
        }

    }
}
