/*
 * Contract for one connection to a data provider's stream, exposing its host and provider,
 * receiving the next item, closing, and reporting status.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position.Connections;

internal interface IArubaConnection
{
    Task<IArubaConnection> Current { get; }
    string Host { get; }
    DataProvider DataProvider { get; }
    Task<IArubaConnection> ReceiveNext(CancellationToken stoppingToken);
    Task Close(CancellationToken stoppingToken);
    Status GetConnectionStatus();
}
