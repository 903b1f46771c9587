/*
 * Subscribes each standard event monitor kind from the factory, waits until the token is
 * cancelled, then unsubscribes the same kinds using the same token.
 */
using Application.Features.LiveView.Abstractions;
using Microsoft.Extensions.Logging;

namespace Application.Features.LiveView;

public sealed class LiveViewEventCollectionService(
    MonitorFactory factory,
    ILogger<LiveViewEventCollectionService> logger)
{
    public async Task Listen(CancellationToken token)
    {
        foreach (var (_, kind) in MonitorFactory.STANDARD_EVENT_MONITORS)
        {
            logger.LogInformation("Subscribing to event monitor: {Kind}", kind);
            factory.GetStandardEventMonitors(kind).Subscribe(token);
        }

        try
        {
            // A delay of -1 never finishes on its own. Cancelling the token makes it throw, which
            // runs the finally block's unsubscribes before the exception leaves Listen.
            await Task.Delay(-1, token);
        }
        finally
        {
            foreach (var (_, kind) in MonitorFactory.STANDARD_EVENT_MONITORS)
            {
                factory.GetStandardEventMonitors(kind).UnSubscribe(token);
            }
        }
    }
}
