/*
 * Reads claims from an identity: a generic lookup by claim type, and a typed reader for the UserId
 * claim, which must parse as a GUID.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;

namespace Dratavo.Mellerex.Share.Extensions
{
    public static class IdentityExtensions
    {
        public static Guid GetUserInfoPublicId(this IIdentity identity)
        {
            // A missing UserId claim throws InvalidOperationException from GetClaimValue; a
            // present value that is not a GUID throws InvalidCastException.
            if (!Guid.TryParse(GetClaimValue(identity, "UserId", required: true), out Guid userInfoPublicId))
            {
                throw new InvalidCastException("User Info Public Id must be a GUID");
            }

            return userInfoPublicId;
        }

        /// <summary>
        /// Null identity throws ArgumentNullException and any non-ClaimsIdentity throws
        /// ArgumentException. The type match is exact and case-sensitive, the first matching claim
        /// wins, and an absent optional claim yields null.
        /// </summary>
        public static string GetClaimValue(this IIdentity identity, string claimType, bool required)
        {
            if (identity == null)
            {
                throw new ArgumentNullException(nameof(identity));
            }
            var claimsIdentity = identity as ClaimsIdentity;
            if (!(identity is ClaimsIdentity claimsIdentities))
            {
                throw new ArgumentException("Identity must be a ClaimsIdentity to use this extension method");
            }

            Claim claim = claimsIdentity.Claims.FirstOrDefault(c => c.Type == claimType);
            if (required && claim == null)
            {
                throw new InvalidOperationException(
                    string.Format(CultureInfo.InvariantCulture, "User Identity Claim {0} does not exist on the Identity object", claimType));
            }

            return claim?.Value;
        }
    }
}
