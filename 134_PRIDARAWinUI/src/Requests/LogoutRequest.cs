/*
 * Sends a bare "logout" message to the pipe client. Unlike the connect and check-in handlers, it
 * shows no toast. Its task completes once the bytes are written or the write is skipped.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record LogoutRequest : IRequest;
internal class LogoutRequestHandler: IRequestHandler<LogoutRequest>
{
    private readonly DorriRoUiPipeServer _ipc;

    public LogoutRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }
    public async Task Handle(LogoutRequest request, CancellationToken cancellationToken)
    {
        await _ipc.Write(new IpcMessage { Kind = "logout" }, cancellationToken);
    }
}
