using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

using Dratavo.DorriRo.LocationService.Framework.Contracts.AccessPoints;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

/// <summary>
/// Interface for the internal data provider implementation.
/// </summary>
public interface ILocationDataAdapterInternal
{
    /// <summary>
    /// Gets the floor image.
    /// </summary>
    /// <param name="floorReference">
    /// A reference that uniquely identifies an indoor floor across the entire Location Hierarchy.
    /// </param>
    /// <param name="configuration">Decrypted data provider of the floor.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Array of bytes of the image.</returns>
    Task<byte[]> GetFloorImage(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken);

    /// <summary>
    /// Gets the map hierarchy.
    /// </summary>
    /// <param name="configuration">Decrypted data provider of the floor.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Map.</returns>
    Task<Map> GetMapHierarchy(DataProvider configuration, CancellationToken cancellationToken);

    /// <summary>
    /// Tests connection.
    /// </summary>
    /// <param name="configuration">Data Provider.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>Connection Status.</returns>
    Task<ConnectionStatus> TestConnection(DataProvider configuration, CancellationToken cancellationToken);

    /// <summary>
    /// Returns a list of access points measured directly from the geospatial floor coordinates
    /// published by each vendor.
    /// </summary>
    /// <param name="configuration">The configuration.</param>
    Task<List<AccessPoint>> GetAccessPoints(
        DataProvider configuration,
        FloorReference floorReference,
        Guid floorImageId,
        CancellationToken cancellationToken);

    /// <summary>
    /// Gets the type of the data provider.
    /// </summary>
    /// <value>
    /// The type of the data provider.
    /// </value>
    DataProviderType DataProviderType { get; }
}
