using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location.Responses;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Location;

/// <summary>
/// Provides methods for interacting with the Cisco Adapter system.
/// </summary>
public interface ICiscoAdapter
{
    /// <summary>
    /// Streams the clients of one floor page by page as they arrive; cancellation stops further
    /// page requests.
    /// </summary>
    IAsyncEnumerable<Client> GetClientsByExternalId(DataProvider configuration, string incomingFloorId, CancellationToken cancellationToken);
}
