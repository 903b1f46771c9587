using MediatR;
using Application.Abstractions;
using Domain.Enums;

namespace Application.Core.XacBus;

/// <summary>
/// For server to send an empty message to make sure the communication is bidirectional from server to xac and vice-versa
/// </summary>
public record SendWakeUpCommand: IRequest;

/// <summary>
/// Sends no data. The WakeUp type alone is the signal.
/// </summary>
internal class SendWakeUpCommandHandler(IXacConnection pipe): IRequestHandler<SendWakeUpCommand>
{
    public async Task Handle(SendWakeUpCommand request, CancellationToken cancellationToken)
    {
        // The payload is empty but never null.
        MellerexMessage setDeviceName = new MellerexMessage()
        {
            Type = MellerexMessageType.WakeUp,
            Payload = ""
        };
        await pipe.Write(setDeviceName, cancellationToken);
        
    }
}
