/*
 * Builds a device action request for the current hunt held in the session cache and sends it over
 * the find channel, with the StopAll flag always added to the caller's actions.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Models;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindDeviceActionRequest(LostDeviceAction Action) : IRequest;

internal class FindDeviceActionRequestHandler(FindCommMessenger comm, ISender sender, FindSessionCache cache)
    : IRequestHandler<FindDeviceActionRequest>
{
    public async Task Handle(FindDeviceActionRequest request, CancellationToken cancellationToken)
    {
        MobiControlConfig mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        LostDeviceAction act = request.Action;
        if (!act.HasFlag(LostDeviceAction.StopAll))
        {
            act |= LostDeviceAction.StopAll;
        }

        var msg = new DeviceAction
        {
            Type = "DeviceAction",
            Mode = "req",
            SessionId = cache.CurrentHunt.SessionId,
            DeviceId = mc.DeviceId,
            HuntingDeviceId = cache.CurrentHunt.MissingDevice.DeviceId,
            ActionConfig = int.Parse(Convert.ToString((int) act, 2)),
            AutoOffDuration = 60,
        };

        await comm.SendFindMessage(msg);
    }
}
