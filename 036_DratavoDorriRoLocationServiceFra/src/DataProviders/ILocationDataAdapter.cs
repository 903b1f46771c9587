using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Interface for Aggregator.
/// </summary>
public interface ILocationDataAdapter
{
    /// <summary>
    /// Gets the floor image.
    /// </summary>
    /// <param name="floorReference">The floor reference.</param>
    /// <param name="dataProviderId">Data provider id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Image bytes.</returns>
    Task<byte[]> GetFloorImage(FloorReference floorReference, Guid dataProviderId, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the map hierarchy.
    /// </summary>
    /// <param name="dataProviderId">Data provider id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Map.</returns>
    Task<Map> GetMapHierarchy(Guid dataProviderId, CancellationToken cancellationToken);

    /// <summary>
    /// Tests the connection.
    /// </summary>
    /// <param name="dataProviderIds">List of Data Provider Ids.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>List of Connection Statuses.</returns>
    Task<IList<ConnectionStatus>> TestConnection(IList<Guid> dataProviderIds, CancellationToken cancellationToken);

    /// <summary>
    /// Creates AccessPoints on Configured Floors.
    /// </summary>
    /// <param name="dataProviderId">Data Provider Id.</param>
    /// <param name="floorReference">Floor Reference.</param>
    /// <param name="userId">The user identifier.</param>
    /// <param name="floorImageId">The floor Image Id.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Conflict Resolution.</returns>
    Task<BulkAccessPointConflictResolution> CreateAccessPoints(
        Guid dataProviderId,
        FloorReference floorReference,
        Guid userId,
        Guid floorImageId,
        CancellationToken cancellationToken);
}
