/*
 * Asks for a device's session log to be cleared by looking up the device's cached find session and
 * sending a FindHuntClearSessLog request with that session's id and the device id.
 */
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindHuntClearSessionLogRequest(Device Device) : IRequest;

internal class FindHuntClearSessionLogRequestHandler(FindCommMessenger comm, FindSessionCache cache)
    : IRequestHandler<FindHuntClearSessionLogRequest>
{
    public async Task Handle(FindHuntClearSessionLogRequest request, CancellationToken cancellationToken)
    {
        // A session must be cached for the device, since SessionId is read without a null check.
        var session = cache.GetFindSession(request.Device.Id);
        var findHuntClearSessionLog = new FindHuntClearSessionLog
        {
            Type = "FindHuntClearSessLog",
            Mode = "req",
            SessionId = session.SessionId,
            DeviceId = request.Device.Id,
        };

        await comm.SendFindMessage(findHuntClearSessionLog);
    }
}
