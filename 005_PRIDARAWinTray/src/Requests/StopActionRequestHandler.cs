/*
 * MediatR handler that turns a StopActionsRequest into a "stop_actions" message for the pipe
 * client, carrying the default empty payload; nothing is sent if no client is connected.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using PRIDARA.WinTray.Services;

namespace PRIDARA.WinTray.Requests;

public record StopActionsRequest : IRequest;


internal class StopActionRequestHandler : IRequestHandler<StopActionsRequest>
{
    private readonly PridaraTrayPipeServer _ipc;

    public StopActionRequestHandler(
        PridaraTrayPipeServer ipc
    )
    {
        _ipc = ipc;
    }

    public async Task Handle(StopActionsRequest request, CancellationToken cancellationToken)
    {
        await _ipc.Write(new IpcMessage
        {
            Kind = "stop_actions"
        }, cancellationToken);
    }
}
