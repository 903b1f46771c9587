/*
 * Asks a credential generator for new ingress credentials and stores each one in the provider's
 * Credentials collection, indexed by its credential type.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

public static class DataProviderCredentialGeneratorExtensions
{
    public static async Task SetNewIngressCredentials(this IDataProviderCredentialGenerator generator, DataProvider? dataProvider)
    {
        // A null generator or provider ends the call quietly, with no change.
        if (generator is null || dataProvider is null)
        {
            return;
        }

        // The default cancellation token is never cancelled, so generation cannot be cancelled
        // from here.
        var credentials = await generator.GenerateIngressCredentials(dataProvider, default);
        foreach (var credential in credentials)
        {
            dataProvider.Credentials[credential.CredentialType] = credential;
        }
    }
}
