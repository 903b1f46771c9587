using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.Settings;

/// <summary>
/// Interface for managing filter settings in the location service.
/// </summary>
public interface IFilterSettingsRepository
{
    /// <summary>
    /// Asynchronously retrieves the current filter settings.
    /// </summary>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the filter settings.</returns>
    Task<FilterSettingsModel> GetFilterSettings(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously retrieves the current filter settings from the cache.
    /// </summary>
    /// <param name="cancellationToken">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the filter settings.</returns>
    Task<FilterSettingsModel> GetFilterSettingsFromCache(CancellationToken cancellationToken);

    /// <summary>
    /// Asynchronously updates the filter settings in the location service.
    /// </summary>
    /// <param name="model">The updated filter settings model.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the filter settings.</returns>
    Task<FilterSettingsModel> UpdateFilterSettings(FilterSettingsModel model);

    /// <summary>
    /// Asynchronously retrieves a list of OS IDs that are allowed for ingestion.
    /// </summary>
    /// <param name="token">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the list of allowed OS IDs.</returns>
    Task<IList<int>> GetAllowedOsIds(CancellationToken token);

    /// <summary>
    /// Asynchronously retrieves a list of OS IDs that are allowed for ingestion from the cache.
    /// </summary>
    /// <param name="token">Token to observe for cancellation requests.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the list of allowed OS IDs.</returns>
    Task<IList<int>> GetAllowedOsIdsFromCache(CancellationToken token);
}
