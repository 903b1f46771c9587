/*
 * Reads the user id and user name claims from a principal's identity, returning null when the
 * principal or its identity is missing.
 */
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.HelpDesk.Framework.Security.Extensions;

namespace Dratavo.Insight.DeviceAnalysis.Api
{
    internal static class ClaimsPrincipalExtensions
    {
        public const string UserIdClaimType = "UserID";

        public static string GetUserId(this IPrincipal claimsPrincipal)
        {
            // This is a direct cast, so an identity that is not a ClaimsIdentity throws
            // InvalidCastException instead of returning null.
            var identity = (ClaimsIdentity)claimsPrincipal?.Identity;

            if (identity == null)
            {
                return null;
            }

            return identity.GetClaimValue(UserIdClaimType, false);
        }

        public static string GetUserName(this IPrincipal claimsPrincipal)
        {
            var identity = (ClaimsIdentity)claimsPrincipal?.Identity;

            if (identity == null)
            {
                return null;
            }

            return identity.GetClaimValue(ClaimTypes.Name, false);
        }
    }
}
