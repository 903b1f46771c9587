using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace Dratavo.DorriRo.LocationService.Database.Access.Statistics;

/// <summary>
/// Provides access to floor statistics data.
/// </summary>
public interface IFloorStatisticsDataProvider
{
    /// <summary>
    /// Gets a collection of all floor statistics.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a collection of floor statistics.</returns>
    Task<ICollection<FloorStatistics>> GetAll(CancellationToken token = default);

    /// <summary>
    /// Gets the floor statistics with the specified location ID.
    /// </summary>
    /// <param name="locationId">The location ID of the floor statistics to retrieve.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the floor statistics with the specified location ID.</returns>
    Task<FloorStatistics> GetFloorStatisticsById(Guid locationId, CancellationToken token = default);

    /// <summary>
    /// Saves all floor statistics to the database.
    /// </summary>
    /// <param name="value">The floor statistics to save.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAll(IEnumerable<FloorStatistics> value, CancellationToken token = default);
}

/// <summary>
/// Defines the contract for IFloorStatisticsRepository.
/// </summary>
public interface IFloorStatisticsRepository
{
    /// <summary>
    /// Gets a collection of all floor statistics.
    /// </summary>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains a collection of floor statistics.</returns>
    Task<ICollection<FloorStatistics>> GetAll(CancellationToken token = default);

    /// <summary>
    /// Gets the floor statistics with the specified location ID.
    /// </summary>
    /// <param name="locationId">The location ID of the floor statistics to retrieve.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the floor statistics with the specified location ID.</returns>
    Task<FloorStatistics> GetFloorStatisticsById(Guid locationId, CancellationToken token = default);

    /// <summary>
    /// Saves all floor statistics to the database.
    /// </summary>
    /// <param name="value">The floor statistics to save.</param>
    /// <param name="token">The cancellation token.</param>
    /// <returns>A task representing the asynchronous operation.</returns>
    Task SaveAll(IEnumerable<FloorStatistics> value, CancellationToken token = default);
}
