/*
 * Flags entries in a list of found devices and forwards the list over the Pridara connection as an
 * IPC message of kind "fd_devices_search". The handler first sets IsHunted to 1 on any device
 * matching the local device id from the MobiControl config. It does the same for any device that
 * is already the missing device of a cached find session. These changes are made in place on the
 * request's DeviceInfo objects.
 */
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages;
using MediatR;
using static Application.Features.FMD.Fixtures;

namespace Application.Core.PridaraBus;

public record SendDeviceListBySearchCommand(
    List<DeviceInfo> DeviceList
) : IRequest;

internal class SendDeviceListBySearchCommandHandler(
    IPridaraConnection pipe,
    FindSessionCache cache,
    ISender sender
) : IRequestHandler<SendDeviceListBySearchCommand>
{
    private readonly IPridaraConnection _pipe = pipe;
    private readonly FindSessionCache _cache = cache;
    private readonly ISender _sender = sender;

    public async Task Handle(
        SendDeviceListBySearchCommand request,
        CancellationToken cancellationToken
    )
    {
        // Both checks run before the write, so the flags are already set in the data that is sent.
        await CheckIfOwnDevice(request.DeviceList);
        CheckIfDeviceAlreadyExists(request.DeviceList);

        var data = new IpcMessage
        {
            Kind = "fd_devices_search",
            Data = request.DeviceList,
        };

        await _pipe.Write(data, cancellationToken);
    }

    private async Task CheckIfOwnDevice(List<DeviceInfo> DeviceList)
    {
        var mc = await _sender.Send(new GetMobiControlConfigQuery());

        // Only DeviceId is compared; if nothing matches, the list is left unchanged.
        foreach (var device in DeviceList.Where(x => x.DeviceId == mc.DeviceId))
        {
            device.IsHunted = 1;
        }
    }

    private void CheckIfDeviceAlreadyExists(List<DeviceInfo> DeviceList)
    {
        foreach (
            var device in DeviceList.Where(c =>
                _cache.GetFindSession(c.DeviceId)?.MissingDevice?.DeviceId == c.DeviceId
            )
        )
        {
            device.IsHunted = 1;
        }
    }
}
