/*
 * Meets the credential generator contract without producing any credentials. It reports no
 * generated types and returns an empty list, while still exposing the provider type it was
 * constructed with.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;

public class EmptyCredentialsGenerator : IDataProviderCredentialGenerator
{
    public DataProviderType Type
    {
        get;
    }

    public IEnumerable<CredentialType> GeneratedTypes => [];

    public EmptyCredentialsGenerator(DataProviderType type)
    {
        Type = type;
    }

    public Task<List<DataProviderCredential>> GenerateIngressCredentials(DataProvider dataProvider,
        CancellationToken cancellationToken = default)
    {
        // A new list is created on each call, so a caller that adds to it does not affect later
        // results.
        return Task.FromResult(new List<DataProviderCredential>());
    }
}
