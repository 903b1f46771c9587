/*
 * Keeps data provider records tied to MobiControl webhooks. It picks or creates one for an
 * installation from a given list, stores a webhook reference on it, and checks or resets its
 * credential age.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

public interface IWebhookDataProviderManager
{
    Task<DataProvider> GetOrCreateProvider(Guid mcInstallationId, IList<DataProvider> mcProviders, CancellationToken cancellationToken);
    Task SetProviderReference(DataProvider provider, Guid webhookReferenceId, CancellationToken cancellationToken);
    Task<bool> CheckOrResetCredentialAge(DataProvider provider, CancellationToken cancellationToken);
}
