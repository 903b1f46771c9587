/*
 * Declares a cancellable step that handles one data provider for a MobiControl connection id and
 * server URL.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;

namespace Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

public interface IWebhookProcessor
{
    Task ProcessProvider(int mcConnectionId, DataProvider provider, string mobiControlUrl, CancellationToken cancellationToken);
}
