/*
 * Handles a MediatR StopActionsRequest by writing a stop_actions message to the client on the
 * tray's named pipe.
 */
using MediatR;
using PRIDARA.WinTray.Services;

namespace PRIDARA.WinTray.Requests;
public record StopActionsRequest : IRequest {};

class StopActionRequestHandler : IRequestHandler<StopActionsRequest>
{
    private readonly PridaraTrayPipeServer _ipc;
    public StopActionRequestHandler(PridaraTrayPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(StopActionsRequest request, CancellationToken cancellationToken)
    {
        // Data keeps its default empty object, so the frame carries
        // {"kind":"stop_actions","data":{}}; with no client connected, Write sends nothing.
        await _ipc.Write(new IpcMessage { Kind = "stop_actions" }, cancellationToken);
    }
}
