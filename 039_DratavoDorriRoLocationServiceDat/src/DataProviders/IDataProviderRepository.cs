using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Database.Access.DataProviders;

/// <summary>
/// Operations handling for the data provider table.
/// </summary>
public interface IDataProviderRepository
{
    /// <summary>
    /// Gets the data provider by its id.
    /// </summary>
    /// <param name="dataProviderId">The data provider id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<DataProvider> GetById(Guid dataProviderId, CancellationToken token = default);

    /// <summary>
    /// Gets the data providers by provider ids.
    /// </summary>
    /// <param name="dataProviderIds">The data provider ids.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<DataProvider>> GetByIds(IList<Guid> dataProviderIds, CancellationToken token = default);

    /// <summary>
    /// Gets the data provider by its ingress userName.
    /// </summary>
    /// <param name="userName">The data provider ingress username.</param>
    /// <param name="providerType">The data provider type.</param>
    /// <param name="token">Cancellation token.</param>
    Task<DataProvider> GetByIngressUserName(string userName, DataProviderType providerType, CancellationToken token = default);

    /// <summary>
    /// Gets the list of all data providers.
    /// </summary>
    /// <param name="includeSystemProviders">if true, the result will include system providers.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<DataProvider>> GetAll(bool includeSystemProviders = false, CancellationToken token = default);

    /// <summary>
    /// Gets the list of all data providers by data provider type.
    /// </summary>
    /// <param name="dataProviderType">A data provider type.</param>
    /// <param name="token">Cancellation token.</param>
    Task<IList<DataProvider>> GetByProviderType(DataProviderType dataProviderType, CancellationToken token = default);

    /// <summary>
    /// Creates a data provider.
    /// </summary>
    /// <param name="dataProvider">A data provider.</param>
    /// <param name="token">Cancellation token.</param>
    Task<Guid> Create(DataProvider dataProvider, CancellationToken token = default);

    /// <summary>
    /// Updates a data provider.
    /// </summary>
    /// <param name="dataProvider">A data provider.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> Update(DataProvider dataProvider, CancellationToken token = default);

    /// <summary>
    /// Deletes a data provider.
    /// </summary>
    /// <param name="id">The data provider id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<DataProviderDeletionResult> Delete(Guid id, CancellationToken token = default);

    /// <summary>
    /// Deletes a range of data providers.
    /// </summary>
    /// <param name="ids">The data provider ids.</param>
    /// <param name="token">Cancellation token.</param>
    Task<DataProviderDeletionResult> DeleteRange(Guid[] ids, CancellationToken token = default);

    /// <summary>
    /// Regenerates the credentials for the provider.
    /// </summary>
    /// <param name="dataProviderId">Data provider Id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<List<DataProviderCredential>> RegenerateCredentials(Guid dataProviderId, CancellationToken token = default);

    /// <summary>
    /// Regenerates the credentials for the provider.
    /// </summary>
    /// <param name="dataProvider">DataProvider.</param>
    /// <param name="token">Cancellation token.</param>
    Task<List<DataProviderCredential>> RegenerateCredentials(DataProvider dataProvider, CancellationToken token = default);

    /// <summary>
    /// Updates the reference id for the provider.
    /// </summary>
    /// <param name="dataProviderId">Data provider Id.</param>
    /// <param name="referenceId">Reference Id.</param>
    /// <param name="token">Cancellation token.</param>
    Task<bool> UpdateReferenceId(Guid dataProviderId, string referenceId, CancellationToken token = default);
}
