/*
 * Contract for building a service client from a configured data provider and checking that
 * provider asynchronously, both cancellable.
 */
namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Location.Client;

public interface IExtremeServiceClientFactory
{
    Task<Abstractions.IExtremeServiceClient> CreateClient(Framework.Contracts.DataProviders.DataProvider dataProvider, CancellationToken cancellationToken);

    Task<bool> TestClientConnection(Framework.Contracts.DataProviders.DataProvider dataProvider, CancellationToken cancellationToken);
}
