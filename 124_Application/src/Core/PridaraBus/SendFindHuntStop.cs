/*
 * Ends a find hunt by sending other requests in order. It forwards the message as hunt info, and
 * stops the finder only when the stopped session is the current hunt. It then removes the session
 * from the cache, resends the device list and pings the UI. Finally, it writes a "find_hunt_stop"
 * message carrying the hunting device ID.
 */
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages;

namespace Application.Core.PridaraBus;

public record SendFindHuntStopCommand(
    FindHuntMsg Msg
) : IRequest;

internal class SendFindHuntStopCommandHandler(
    IPridaraConnection pipe,
    FindSessionCache cache,
    ISender sender
) : IRequestHandler<SendFindHuntStopCommand>
{
    /// <summary>
    /// Send WPF stop hunt message and forwarding 
    /// </summary>
    public async Task Handle(SendFindHuntStopCommand request, CancellationToken cancellationToken)
    {
        // send to WPF
        await sender.Send(new SendFindHuntInfoCommand(request.Msg), cancellationToken);

        // stop finding
        if (cache.CurrentHunt?.SessionId == request.Msg.SessionId)
            await sender.Send(new StopPridaraFinder(), cancellationToken);

        // remove stopped sessions
        cache.RemoveFindSession(request.Msg);

        // Sent after the removal, so the list is rebuilt from the updated cache.
        await sender.Send(new SendFindDeviceListCommand(), cancellationToken);

        await sender.Send(new PingPridaraUiCommand(), cancellationToken);

        var message = new IpcMessage
        {
            Kind = "find_hunt_stop",
            Data = new Device { Id = request.Msg.HuntingDeviceId }
        };

        await pipe.Write(message, cancellationToken);
    }
}
