/*
 * Sends the tray a flash-action IPC message whose data is the request's Start flag, written over
 * the tray connection with the caller's cancellation token.
 */
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.XWinTrayBus;

public record SendFlashActionCommand(bool Start) : IRequest;

internal class SendFlashActionCommandHandler : IRequestHandler<SendFlashActionCommand>
{
    private readonly IWinTrayConnection _pipe;

    public SendFlashActionCommandHandler(IWinTrayConnection pipe)
    {
        _pipe = pipe;
    }

    public async Task Handle(SendFlashActionCommand request, CancellationToken cancellationToken)
    {
        var message = new IpcMessage
        {
            Kind = WinTrayXmsgKind.FLASH_ACTION,
            Data = request.Start
        };

        await _pipe.Write(message, cancellationToken);
    }
}
