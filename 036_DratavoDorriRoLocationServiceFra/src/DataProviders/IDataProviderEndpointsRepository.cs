using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Provides an interface for interactions with the Data Provider Endpoints repository.
/// </summary>
public interface IDataProviderEndpointsRepository
{
    /// <summary>
    /// Retrieves a public URL by data provider type.
    /// </summary>
    /// <returns>public url related to the data provider</returns>
    Task<string> GetPublicUrl(DataProviderType type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves public URLs from the Data Provider Endpoints table by data provider type.
    /// </summary>
    /// <param name="type">Data provider type.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Instance id to public url dictionary grouped by data provider type.</returns>
    Task<IDictionary<int, string>> GetAllPublicUrlsByType(DataProviderType type, CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves public URLs from the Data Provider Endpoints table grouped by data provider type.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Data provider type to public url dictionary grouped by data provider type.</returns>
    Task<IDictionary<DataProviderType, string>> GetAllPublicUrls(CancellationToken cancellationToken = default);

    /// <summary>
    /// Retrieves public URLs from the Data Provider Endpoints table by service instance id grouped by data provider type.
    /// </summary>
    /// <param name="serviceInstanceId">Service instance id.</param>
    /// <param name="cancellationToken">Cancellation token.</param>
    /// <returns>Data provider type to public url dictionary grouped by data provider type.</returns>
    Task<IDictionary<DataProviderType, string>> GetAllPublicUrlsByServiceInstanceId(
        int serviceInstanceId,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Updates the public url with according type and service instance id.
    /// </summary>
    /// <param name="serviceInstanceId">Instance id.</param>
    /// <param name="type">Data provider type.</param>
    /// <param name="publicUrl">Url.</param>
    /// <param name="cancellationToken">Task cancel returned in case of the process is no longer required.</param>
    /// <returns>Updates the public url with according type and service instance id.</returns>
    Task<bool> UpdatePublicUrl(int serviceInstanceId, DataProviderType type, string publicUrl, CancellationToken cancellationToken = default);
}
