/*
 * Fetches the current configuration through a mediator query and writes its device name to the XAC
 * pipe as a set-device-name message.
 */
using MediatR;
using Application.Abstractions;
using Application.Core.MobiControl;
using Domain.Enums;

namespace Application.Core.XacBus;

public record SendDeviceNameCommand : IRequest;

internal class SendDeviceNameCommandHandler(IXacConnection pipe, ISender sender) : IRequestHandler<SendDeviceNameCommand>
{
    public async Task Handle(SendDeviceNameCommand request, CancellationToken cancellationToken)
    {
        // Retrieve current MobiControl configuration
        GetMobiControlConfigQuery configQuery = new GetMobiControlConfigQuery();
        // The pipe write happens only after this query completes, and its DeviceName becomes the
        // payload.
        MobiControlConfig config = await sender.Send(configQuery, cancellationToken);
        
        MellerexMessage setDeviceName = new MellerexMessage()
        {
            Type = MellerexMessageType.SetDeviceName,
            Payload = config.DeviceName
        };
        await pipe.Write(setDeviceName, cancellationToken);
    }
}
