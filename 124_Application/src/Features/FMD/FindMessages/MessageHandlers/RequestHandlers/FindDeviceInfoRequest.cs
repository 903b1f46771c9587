/*
 * Starts live tracking of a missing device. The request carries an untyped argument that must be a
 * Device; the handler looks up that device's find session in the cache and sends a TrkStart
 * request with command Start for it over the find channel.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindDeviceInfoRequest(object Args) : IRequest
{
    /// <summary>
    /// The cast runs when the request is constructed, so an argument that is not a Device throws
    /// InvalidCastException at creation, before any handler runs.
    /// </summary>
    public Device DeviceData { get; init; } = (Device)Args;
}

internal class FindDeviceInfoRequestHandler(
    FindCommMessenger comm,
    ISender sender,
    FindSessionCache cache) : IRequestHandler<FindDeviceInfoRequest>
{
    public async Task Handle(FindDeviceInfoRequest request, CancellationToken cancellationToken)
    {
        MobiControlConfig mc = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        FindSession findSession = cache.GetFindSession(request.DeviceData.Id);

        var msg = new TrkStartReq
        {
            Type = "TrkStart",
            Mode = "req",
            Status = "ok",
            SessionId = findSession.SessionId,
            State = "live",
            DeviceId = mc.DeviceId,
            HuntingDeviceId = findSession.MissingDevice.DeviceId,
            BleAutoOff = 10,
            Command = TrkStartReq.TrkStartCmd.Start
        };

        await comm.SendFindMessage(msg);
    }
}
