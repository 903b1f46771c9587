/*
 * Contract for obtaining an IArubaClient for one data provider; ArubaClientFactory authenticates
 * before returning it.
 */
using System.Threading;
using System.Threading.Tasks;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Location.Client;

public interface IArubaClientFactory
{
    Task<IArubaClient> CreateClient(DataProvider dataProvider, CancellationToken cancellationToken);
}
