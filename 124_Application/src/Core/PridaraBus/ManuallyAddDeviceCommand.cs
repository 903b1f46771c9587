/*
 * Puts the request's device into the find-session cache, wrapped in a FindHuntStart. It then sends
 * PingPridaraUiCommand and SendFindDeviceListCommand in that order.
 */
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages;
using MediatR;

namespace Application.Core.PridaraBus;

public record ManuallyAddDeviceCommand(FindDeviceInfo DeviceInfo) : IRequest;

internal class ManuallyAddDeviceCommandHandler(FindSessionCache cache,ISender sender) : IRequestHandler<ManuallyAddDeviceCommand>
{
    private readonly ISender _sender = sender;
    private readonly FindSessionCache _cache = cache;

    public async Task Handle(ManuallyAddDeviceCommand request, CancellationToken cancellationToken)
    {
        // Session id 0 is fixed here, so every device added through this handler carries the same
        // id.
        _cache.AddFindSession(new FindHuntStart
        {
            SessionId = 0,
            HuntingDevice = request.DeviceInfo
        });

        await _sender.Send(new PingPridaraUiCommand(), cancellationToken);

        await _sender.Send(new SendFindDeviceListCommand(), cancellationToken);
    }

}
