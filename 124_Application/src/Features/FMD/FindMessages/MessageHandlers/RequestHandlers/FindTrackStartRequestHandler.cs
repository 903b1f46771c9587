/*
 * Starts or stops tracking of a device. A start request starts the finder first. When a hunt is
 * current, a TrkStart message with command 1 (start) or 2 (stop) is sent for the device's cached
 * session. A stop request stops the finder whether or not a message follows.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindTrackStartRequest(bool Start, Device Device) : IRequest;

internal class FindTrackStartRequestHandler(FindCommMessenger comm, ISender sender, FindSessionCache cache, PridaraFinder finder)
    : IRequestHandler<FindTrackStartRequest>
{
    public async Task Handle(FindTrackStartRequest request, CancellationToken cancellationToken)
    {
        var mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        if (request.Start)
            await finder.StartFinder(request.Device);

        // Without a current hunt no track message is sent, but on a stop request the finder is
        // still stopped.
        if (cache.CurrentHunt == null)
        {
            if (!request.Start)
                finder.StopFinder(cancellationToken);
            return;
        }

        TrkStartReq req = new()
        {
            Type = "TrkStart",
            Mode = "req",
            Status = "ok",
            SessionId = cache.GetFindSession(request.Device.Id).SessionId,
            State = "live",
            DeviceId = mc.DeviceId,
            HuntingDeviceId = cache.GetFindSession(request.Device.Id).MissingDevice.DeviceId,
            BleAutoOff = request.Device.BleDuration,
            Command = request.Start ? 1 : 2
        };

        // On stop, the finder is stopped after the message is built and before it is sent.
        if (!request.Start)
            finder.StopFinder(cancellationToken);

        await comm.SendFindMessage(req);
    }
}
