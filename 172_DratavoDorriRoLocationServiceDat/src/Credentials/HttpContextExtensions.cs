/*
 * Reads and writes the claims the authorization filter attaches: a data provider id claim and the
 * standard name claim.
 */
using Microsoft.AspNetCore.Http;
using System.Security.Claims;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

public static class HttpContextExtensions
{
    private const string DataProviderClaimType = "DataProviderId";

    public static Guid GetDataProviderIdFromClaim(this HttpContext context)
    {
        var idString = context?.User.Claims.FirstOrDefault(claim => claim.Type == DataProviderClaimType)?.Value ?? string.Empty;
        // Returns Guid.Empty when the context is null, the claim is missing, or its value does not
        // parse as a Guid.
        return Guid.TryParse(idString, out var id) ? id : Guid.Empty;
    }

    public static void SetDataProviderClaim(this HttpContext context, Guid dataProviderId)
    {
        ArgumentNullException.ThrowIfNull(context, nameof(context));

        context.SetClaim(new Claim(DataProviderClaimType, dataProviderId.ToString()));
    }

    public static void SetNameClaim(this HttpContext context, string name)
    {
        ArgumentNullException.ThrowIfNull(context, nameof(context));

        context.SetClaim(new Claim(ClaimTypes.Name, name));
    }

    private static void SetClaim(this HttpContext context, Claim claim)
    {
        // Claims go on the first identity; when the user has none, a new identity without an
        // authentication type is added, which reports IsAuthenticated as false.
        var claimsIdentity = context.User.Identities.FirstOrDefault();
        if (claimsIdentity == null)
        {
            claimsIdentity = new ClaimsIdentity();
            context.User.AddIdentity(claimsIdentity);
        }

        claimsIdentity.AddClaim(claim);
    }
}
