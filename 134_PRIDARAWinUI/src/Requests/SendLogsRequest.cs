/*
 * Handling this argument-free request writes a single "send_logs" message to the injected pipe
 * server.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Requests;

public record SendLogsRequest : IRequest;


internal class SendLogsRequestHandler : IRequestHandler<SendLogsRequest>
{
    private readonly DorriRoUiPipeServer _ipc;

    public SendLogsRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }


    /// <summary>
    /// Completes when the pipe write completes, with the caller's cancellation token forwarded.
    /// </summary>
    public async Task Handle(SendLogsRequest request, CancellationToken cancellationToken)
    {

        var ipcMessage = new IpcMessage
        {
            Kind = "send_logs",
        };

        await _ipc.Write(ipcMessage, cancellationToken);

    }
}
