/*
 * Asks for a location refresh during a hunt. It takes this device's id from the configuration and
 * the device's cached find session, then sends a TrkStart message with command 3 that names the
 * session and the hunted device.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindHuntLocationRefreshRequest(Device Device) : IRequest;

internal class FindHuntLocationRefreshRequestHandler(FindCommMessenger comm, ISender sender, FindSessionCache cache) : IRequestHandler<FindHuntLocationRefreshRequest>
{
    public async Task Handle(FindHuntLocationRefreshRequest request, CancellationToken cancellationToken)
    {
        var mobiControlConfig = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        var ses = cache.GetFindSession(request.Device.Id);
        // A device with no cached session sends nothing, although the configuration has already
        // been fetched.
        if (ses is null)
            return;

        TrkStartReq req = new()
        {
            Type = "TrkStart",
            SessionId = ses.SessionId,
            DeviceId = mobiControlConfig.DeviceId,
            HuntingDeviceId = ses.MissingDevice.DeviceId,
            Command = 3
        };
        await comm.SendFindMessage(req);
    }
}
