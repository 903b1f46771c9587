using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

/// <summary>
/// Interface for Juniper location adapter with specialized use cases.
/// </summary>
/// <remarks>
/// Extends <see cref="ILocationDataAdapter"/> to expose Juniper-specific operations
/// and data mapping capabilities for internal use within the Juniper adapter namespace.
/// </remarks>
public interface IJuniperAdapter : ILocationDataAdapter
{
    /// <summary>
    /// Gets clients associated with a given floor reference.
    /// </summary>
    /// <param name="floorReference">The unique identifier of the floor to retrieve.</param>
    /// <param name="dataProvider">Configuration for the Juniper data provider.</param>
    /// <param name="cancellationToken">Signal to cancel the operation.</param>
    /// <returns>A read-only list of Juniper clients at the specified floor.</returns>
    /// <exception cref="JuniperBusinessLogicException">Thrown when business logic errors occur during data retrieval.</exception>
    Task<IReadOnlyList<JuniperClient>> GetClients(FloorReference floorReference, DataProvider dataProvider, CancellationToken cancellationToken);
}
