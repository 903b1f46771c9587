/*
 * Reads claim values from an identity that must be a ClaimsIdentity, and parses the UserId claim
 * as a Guid; a missing required claim or a non-GUID value throws rather than returning a default.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Security.Claims;
using System.Security.Principal;


namespace Dratavo.DorriRo.LiveSupport.Share.Extensions;

public static class IdentityExtensions
{
    public static Guid GetUserInfoPublicId(this IIdentity identity)
    {

	    // With required set to true, a missing UserId claim throws InvalidOperationException
	    // before parsing, and a present but malformed value throws InvalidCastException.
	    if (!Guid.TryParse(identity.GetClaimValue("UserId", required: true), out var userId))
		    throw new InvalidCastException("User Info Public Id must be a GUID");
	    return userId;
    }

    public static string GetClaimValue(this IIdentity identity, string claimType, bool required)
    {
        if (identity == null)
        {
            throw new ArgumentNullException(nameof(identity));
        }

        if (!(identity is ClaimsIdentity claimsIdentity))
        {
            throw new ArgumentException("Identity must be a ClaimsIdentity to use this extension method");
        }

        // Only the first claim of this type is used, and type matching is ordinal and
        // case-sensitive.
        var claim = claimsIdentity.Claims.FirstOrDefault(c => c.Type == claimType);
        if (required && claim == null)
        {
            throw new InvalidOperationException(string.Format(CultureInfo.InvariantCulture, "User Identity Claim {0} does not exist on the Identity object", claimType));
        }
        
        // When required is false, a missing claim yields null.
        return claim?.Value;
    }
}
