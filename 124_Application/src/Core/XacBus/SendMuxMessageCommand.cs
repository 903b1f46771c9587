/*
 * Wraps a caller-supplied string in a mux-type message and writes it to the XAC pipe unchanged.
 */
using MediatR;
using Application.Abstractions;
using Domain.Enums;

namespace Application.Core.XacBus;

public record SendMuxMessageCommand : IRequest
{
    /// <summary>
    /// Required, so every command must set the text that becomes the payload.
    /// </summary>
    public required string Message;
}

internal class SendMuxMessageCommandHandler(IXacConnection pipe) : IRequestHandler<SendMuxMessageCommand>
{
    public async Task Handle(SendMuxMessageCommand request, CancellationToken cancellationToken)
    {
        MellerexMessage muxMessage = new MellerexMessage()
        {
            Type = MellerexMessageType.MuxMessage,
            Payload = request.Message
        };
        await pipe.Write(muxMessage, cancellationToken);
    }
}
