/*
 * Declares the contract for fetching the Juniper clients on a given floor, using a data provider
 * configuration and honouring cancellation.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Location;

public interface IJuniperAdapter
{
    Task<IReadOnlyList<JuniperClient>> GetClients(FloorReference floorReference, DataProvider configuration, CancellationToken cancellationToken);
}
