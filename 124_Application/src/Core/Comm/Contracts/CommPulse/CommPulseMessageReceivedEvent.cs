/*
 * Handles a received pulse notification by logging it, recording a heartbeat and replying with a
 * pulse through the comm manager. The heartbeat is recorded before the reply is awaited, so it
 * counts even if sending fails.
 */
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.Comm.Contracts.CommPulse;

public sealed record CommPulseMessageReceivedEvent : INotification
{
    private sealed class Handler(
        ILogger<Handler> logger,
        ICommManagerService comm,
        HeartBeatService heartBeatService
        ) : INotificationHandler<CommPulseMessageReceivedEvent>
    {
        public async Task Handle(
            CommPulseMessageReceivedEvent request, 
            CancellationToken token)
        {
            logger.LogDebug("Received pulse message from LANDANIX");
            heartBeatService.Beat();
            await comm.SendPulse();
        }
    }
}
