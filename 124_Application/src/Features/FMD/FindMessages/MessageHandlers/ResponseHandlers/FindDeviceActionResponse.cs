using Application.Core.MobiControl;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Models;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;

public record FindDeviceActionResponse(LostDeviceAction Action) : IRequest;

internal class FindDeviceActionResponseHandler : IRequestHandler<FindDeviceActionResponse>
{
    private readonly FindCommMessenger _comm;
    private readonly ISender _sender;
    private readonly FindSessionCache _cache;

    public FindDeviceActionResponseHandler(FindCommMessenger comm, ISender sender, FindSessionCache cache)
    {
        _comm = comm;
        _sender = sender;
        _cache = cache;
    }

    /// <summary>
    /// Acknowledges a device action with a fixed "DeviceAction"/"resp" message.
    /// </summary>
    public async Task Handle(FindDeviceActionResponse request, CancellationToken cancellationToken)
    {
        // The config is fetched on every call, so a changed device id is picked up on the next
        // reply.
        var config = await _sender.Send(new GetMobiControlConfigQuery(), cancellationToken);
        // Both DeviceId and HuntingDeviceId take the configured device id. SessionId is read from
        // the cache when the reply is built, so it follows whichever hunt is current at that
        // moment.
        var resp = new DeviceAction
        {
            Type = "DeviceAction",
            Mode = "resp",
            SessionId = _cache.CurrentHunt.SessionId!,
            DeviceId = config.DeviceId!,
            HuntingDeviceId = config.DeviceId!
        };
        await _comm.SendFindMessage(resp);
    }
}
