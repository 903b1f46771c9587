/*
 * When the comm layer raises its connected event, a status command goes through the mediator. Its
 * handler then writes a connected or disconnected message to the XAC pipe.
 */
using MediatR;
using Application.Abstractions;
using Application.Core.Comm;
using Domain.Enums;

namespace Application.Core.XacBus;

public record SendCommStatusCommand : IRequest;

public sealed class CommConnectedNotificationHandler(ISender sender) : INotificationHandler<Application.Core.Comm.Events.CommConnectedEvent>
{
    public async Task Handle(Application.Core.Comm.Events.CommConnectedEvent commEvent, CancellationToken token)
    {
        await sender.Send(new SendCommStatusCommand(), token);
    }
}

internal class SendCommStatusCommandHandler(ICommManagerService comm, IXacConnection pipe): IRequestHandler<SendCommStatusCommand>
{
    public async Task Handle(SendCommStatusCommand request, CancellationToken cancellationToken)
    {
        MellerexMessage commStatus = new MellerexMessage()
        {
            Type = MellerexMessageType.CommDisconnected,
            Payload = ""
        };
        // Connected is reported only when the comm service is both connected and authenticated.
        // Otherwise the default disconnected message is written, and both messages carry an empty
        // payload.
        if (comm?.IsConnected == true && comm.IsAuthenticated)
        {
            commStatus = new MellerexMessage()
            {
                Type = MellerexMessageType.CommConnected,
                Payload = ""
            };
        }
        await pipe.Write(commStatus, cancellationToken);
    }
}
