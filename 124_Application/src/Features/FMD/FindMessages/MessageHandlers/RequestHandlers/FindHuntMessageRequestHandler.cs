/*
 * Sends a hunt message of a caller-chosen type for a device that has a cached find session, and
 * updates the cache first. A begin message marks the hunt as started, and a found or stop message
 * removes the session. The message carries the session id, this device's id from the
 * configuration, the hunted device's id and the device's text. Devices without a cached session
 * are ignored.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindHuntMessageRequest(string MessageType, Device DeviceInfo) : IRequest;

internal class FindHuntMessageRequestHandler(FindCommMessenger comm, FindSessionCache cache, ISender sender)
    : IRequestHandler<FindHuntMessageRequest>
{
    public async Task Handle(FindHuntMessageRequest request, CancellationToken cancellationToken)
    {
        var mobiControlConfig = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        var findSession = cache.GetFindSession(request.DeviceInfo.Id);
        if (findSession is not null)
        {
            var message = new FindHuntMsg
            {
                SessionId = findSession.SessionId,
                Type = request.MessageType,
                DeviceId = mobiControlConfig.DeviceId,
                HuntingDeviceId = findSession.MissingDevice.DeviceId,
                Message = request.DeviceInfo?.Message ?? string.Empty,
            };

            // Other message types leave the cache unchanged but are still sent. The cache changes
            // before the zero-id check, so a session with id 0 still begins or ends locally even
            // though no message goes out.
            switch (request.MessageType)
            {
                case "FindHuntBegin":
                    cache.StartHunt(request.DeviceInfo.Id);
                    break;
                case "FindHuntFound":
                    // Removal takes the built message rather than the device id, and the message
                    // already holds the values read from the session.
                    cache.RemoveFindSession(message);                   
                    break;
                case "FindHuntStop":
                    cache.RemoveFindSession(message);                   
                    break;
            }

            if (findSession.SessionId == 0)
                return;

            await comm.SendFindMessage(message);
        }
    }
}
