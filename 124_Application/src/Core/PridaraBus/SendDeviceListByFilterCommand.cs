/*
 * Flags group devices as hunted before sending them over the Pridara connection as an IpcMessage
 * of kind "devices_by_filter". A device gets IsHunted = 1 if it matches this machine's MobiControl
 * device id or is the missing device of a cached find session. The flags are set on the same
 * objects the message carries, so both checks run before the write.
 */
using Application.Abstractions;
using Application.Core.MobiControl;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD;
using Application.Features.FMD.FindMessages;
using MediatR;
using Microsoft.Extensions.Configuration;

namespace Application.Core.PridaraBus;

public record SendDeviceListByFilterCommand(List<GroupDeviceInfo> DeviceList) : IRequest;

internal class SendDeviceListByFilterCommandHandler : IRequestHandler<SendDeviceListByFilterCommand>
{
    private readonly IPridaraConnection _pipe;
    private readonly FindCache _cache;
    private readonly ISender _sender;


    public SendDeviceListByFilterCommandHandler(
        IPridaraConnection pipe,
        FindCache cache,
        ISender sender)
    {
        _pipe = pipe;
        _cache = cache;
        _sender = sender;
    }

    public async Task Handle(SendDeviceListByFilterCommand request, CancellationToken cancellationToken)
    {
        await CheckIfOwnDevice(request.DeviceList);
        CheckIfDeviceAlreadyExists(request.DeviceList);

        var message = new IpcMessage
        {
            Kind = "devices_by_filter",
            Data = request.DeviceList
        };
        
        await _pipe.Write(message, cancellationToken);
    }

    private async Task CheckIfOwnDevice(List<GroupDeviceInfo> DeviceList)
    {
        // The MobiControl config is fetched once per command and compared against every listed
        // device.
        var mc = await _sender.Send(new GetMobiControlConfigQuery());
        IEnumerable<GroupDeviceInfo> MobiDevice = DeviceList.Where(x => x.DeviceId == mc.DeviceId);
        foreach (var item in MobiDevice)
        {
            item.IsHunted = 1;
        }
    }

    private void CheckIfDeviceAlreadyExists(List<GroupDeviceInfo> DeviceList)
    {
        IEnumerable<GroupDeviceInfo> devices = DeviceList.Where(
            c => _cache.GetFindSession(c.DeviceId)?.MissingDevice?.DeviceId == c.DeviceId);

        foreach (var item in devices)
        {
            item.IsHunted = 1;
        }
    }
}
