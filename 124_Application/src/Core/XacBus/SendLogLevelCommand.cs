/*
 * Asks the mediator for the current log level as a string and writes it to the XAC pipe as a
 * set-log-level message.
 */
using MediatR;
using Application.Abstractions;
using Application.Core.PridaraBus;
using Domain.Enums;

namespace Application.Core.XacBus;

public record SendLogLevelCommand : IRequest;

internal class SendLogCommandHandler(IXacConnection pipe, ISender sender): IRequestHandler<SendLogLevelCommand>
{
    public async Task Handle(SendLogLevelCommand request, CancellationToken cancellationToken)
    {
        GetLogLevelCommand command = new();
        // The returned string is passed through unchanged as the message payload.
        string logLevel =  await sender.Send(command, cancellationToken);
        MellerexMessage setLogLevel = new MellerexMessage()
        {
            Type = MellerexMessageType.SetLogLevel,
            Payload = logLevel
        };
        await pipe.Write(setLogLevel, cancellationToken);
    }
}
