/*
 * Groups a claims principal with an issuer flag and the sub claim value.
 */
using System.Security.Claims;

namespace Dratavo.Mellerex.Share.Model.Authorization
{
    public class TokenDetails
    {
        public ClaimsPrincipal ClaimsPrincipal { get; set; }
        public bool IsLandanixIssuer { get; set; }
        public string SubClaimValue { get; set; }
    }
}
