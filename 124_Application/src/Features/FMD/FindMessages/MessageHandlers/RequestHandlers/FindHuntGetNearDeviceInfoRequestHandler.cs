/*
 * Asks for information about nearby devices. It reads this device's id from the configuration
 * query and sends a FindHuntGetNearDevInfo message listing the ids of the devices in the request.
 */
using Application.Core.MobiControl;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.Contracts.Outgoing;
using MediatR;

namespace Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

public record FindHuntGetNearDeviceInfoRequest(List<Device> DeviceList) : IRequest;

internal class FindHuntGetNearDeviceInfoRequestHandler(FindCommMessenger comm, ISender sender)
    : IRequestHandler<FindHuntGetNearDeviceInfoRequest>
{
    public async Task Handle(FindHuntGetNearDeviceInfoRequest request, CancellationToken cancellationToken)
    {
        var mobiControlConfig = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);

        var findHuntGetNearDevInfo = new FindHuntGetNearDevInfo
        {
            Type = "FindHuntGetNearDevInfo",
            DeviceID = mobiControlConfig.DeviceId,
            DeviceList = request.DeviceList.Select(x => x.Id).ToList(),
        };

        await comm.SendFindMessage(findHuntGetNearDevInfo);
    }
}
