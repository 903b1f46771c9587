/*
 * Reads the user id and user name claims from a principal, returning null when the principal is
 * null or its identity is not a ClaimsIdentity.
 */
using System.Security.Claims;
using System.Security.Principal;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Extensions;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Api
{
    internal static class ClaimsPrincipalExtensions
    {
        /// <summary>
        /// Claim type looked up by GetUserId, passed as written to GetClaimValue.
        /// </summary>
        public const string UserIdClaimType = "UserID";

        public static string GetUserId(this IPrincipal claimsPrincipal)
        {
            if (claimsPrincipal?.Identity is not ClaimsIdentity c)
            {
                return null;
            }

            return c.GetClaimValue(UserIdClaimType, false);
        }

        public static string GetUserName(this IPrincipal claimsPrincipal)
        {
            if (claimsPrincipal?.Identity is not ClaimsIdentity c)
            {
                return null;
            }

            return c.GetClaimValue(ClaimTypes.Name, false);
        }
    }
}
