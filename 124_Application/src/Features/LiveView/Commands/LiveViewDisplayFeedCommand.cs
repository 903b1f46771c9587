/*
 * Runs one immediate live view collection for a session: the service is loaded with that session's
 * display topics, collects once and is then stopped.
 */
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Services;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.LiveView.Commands;

internal record LiveViewDisplayFeed(SessionId Id) : IRequest;

internal sealed class LiveViewDisplayFeedCommandHandler(
    ILiveViewPeriodicCollectionService liveViewService,
    ILogger<LiveViewDisplayFeedCommandHandler> logger)
    : IRequestHandler<LiveViewDisplayFeed>
{
    public async Task Handle(LiveViewDisplayFeed request, CancellationToken cancellationToken)
    {
        logger.LogDebug("Triggering instant liveview collection");
        liveViewService.LoadDisplayTopics(request.Id);

        // Each call is awaited, so Stop begins only after Collect has finished.
        await liveViewService.Collect();

        await liveViewService.Stop();
    }
}
