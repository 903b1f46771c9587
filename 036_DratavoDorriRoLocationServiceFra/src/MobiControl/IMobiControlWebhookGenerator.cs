/*
 * Declares one cancellable asynchronous pass that checks webhooks and updates them.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;

public interface IMobiControlWebhookGenerator
{
    Task CheckAndUpdateWebhooks(CancellationToken cancellationToken);
}
