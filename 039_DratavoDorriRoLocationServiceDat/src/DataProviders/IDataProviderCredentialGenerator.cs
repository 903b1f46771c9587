using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

/// <summary>
/// Defines a contract for the data provider credential generator.
/// </summary>
public interface IDataProviderCredentialGenerator
{
    /// <summary>
    /// Gets the data provider type.
    /// </summary>
    DataProviderType Type { get; }

    /// <summary>
    /// Gets the generated types.
    /// </summary>
    IEnumerable<CredentialType> GeneratedTypes { get; }

    /// <summary>
    /// Generates ingress credentials for data provider.
    /// </summary>
    /// <param name="dataProvider">The data provider.</param>
    /// <param name="cancellationToken">A cancellation token.</param>
    Task<List<DataProviderCredential>> GenerateIngressCredentials(DataProvider dataProvider, CancellationToken cancellationToken = default);
}
