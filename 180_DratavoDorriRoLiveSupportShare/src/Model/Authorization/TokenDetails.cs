/*
 * Carries a claims principal alongside an issuer flag and the token's subject claim value.
 */
using System.Security.Claims;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.Authorization;
public class TokenDetails
{
	public ClaimsPrincipal ClaimsPrincipal { get; set; }
	public bool IsLandanixIssuer { get; set; }
	public string SubClaimValue { get; set; } //subject claim value
}
