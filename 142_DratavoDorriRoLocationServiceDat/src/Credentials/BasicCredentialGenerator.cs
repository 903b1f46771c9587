/*
 * Issues one new credential for each credential type that GeneratedTypes yields for a data
 * provider. Each credential gets a lowercase GUID string as its id and a key from
 * GenerateKey.GenerateUniqueKey of length CredentialLength as its secret. Both methods are
 * virtual, so subclasses can change the whole batch or only how each credential is built.
 */
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Core.Security;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common.Credentials;

public partial class BasicCredentialGenerator : IDataProviderCredentialGenerator
{
    protected const int CredentialLength = 20;

    public DataProviderType Type
    {
        get;
    }

    public BasicCredentialGenerator(DataProviderType type)
    {
        Type = type;
    }

    public virtual Task<List<DataProviderCredential>> GenerateIngressCredentials(DataProvider dataProvider,
        CancellationToken cancellationToken = default)
    {
        // The work is synchronous, so the returned task has already completed and
        // cancellationToken is never checked.
        return Task.FromResult(GeneratedTypes.Select(t => CreateNewCredentials(t, dataProvider))
            .ToList());
    }

    protected virtual DataProviderCredential CreateNewCredentials(CredentialType type, DataProvider dataProvider)
    {
        var id = Guid.NewGuid().ToString().ToLowerInvariant();
        var secret = GenerateKey.GenerateUniqueKey(CredentialLength);
        return new DataProviderCredential(type, id, secret);
    }
}
