/*
 * Requests details of a device's find session by sending a FindHuntGetSessInfo request with the id
 * of that device's cached session.
 */
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindHuntGetSessInfoRequest(Device Device) : IRequest;

internal class FindHuntGetSessInfoRequestHandler(FindCommMessenger comm, FindSessionCache cache) : IRequestHandler<FindHuntGetSessInfoRequest>
{
    public async Task Handle(FindHuntGetSessInfoRequest request, CancellationToken cancellationToken)
    {
        // A session must be cached for the device, since it is read without a null check.
        var session = cache.GetFindSession(request.Device.Id);

        // The session id alone identifies the request, and no device id is set.
        var findHuntGetSession = new FindHuntGetSessInfo
        {
            Type = "FindHuntGetSessInfo",
            Mode = "req",
            SessionId = session.SessionId,
        };

        await comm.SendFindMessage(findHuntGetSession);    
    }
}
