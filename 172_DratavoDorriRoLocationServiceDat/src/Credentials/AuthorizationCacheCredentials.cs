/*
 * Immutable cache entry holding a provider's credentials keyed by type plus its provider id; an
 * empty dictionary marks a failed lookup.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Credentials;

public record AuthorizationCacheCredentials(
    Dictionary<CredentialType, DataProviderCredential> Credentials,
    Guid ProviderId
)
{
    /// <summary>
    /// Throws instead of returning null, so callers must first check that the dictionary holds
    /// Basic_Auth.
    /// </summary>
    internal DataProviderCredential BasicCredential => Credentials.TryGetValue(CredentialType.Basic_Auth,
        out var basicAuthCredential)
        ? basicAuthCredential
        : throw new InvalidDataException("Basic Auth credentials missing");

    public DataProviderCredential? SigningCredential => Credentials.GetValueOrDefault(CredentialType.Signed);

    internal static AuthorizationCacheCredentials Empty(Guid? providerId) => new(new Dictionary<CredentialType, DataProviderCredential>(), providerId ?? Guid.Empty);
}
