/*
 * Handles a parameterless request by raising the comm-connect toast first and then writing a
 * "connect" message through the shared pipe server. If no client is attached, the write is skipped
 * with only a logged warning.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record AttemptCommConnectionRequest : IRequest;
internal class AttemptCommConnectionRequestHandler: IRequestHandler<AttemptCommConnectionRequest>
{
    private readonly DorriRoUiPipeServer _ipc;
    private readonly Toaster _toaster;

    public AttemptCommConnectionRequestHandler(DorriRoUiPipeServer ipc, Toaster toaster)
    {
        _ipc = ipc;
        _toaster = toaster;
    }
    public async Task Handle(AttemptCommConnectionRequest request, CancellationToken cancellationToken)
    {
        _toaster.CommConnect();
        await _ipc.Write(new IpcMessage { Kind = "connect" }, cancellationToken);
    }
}
