/*
 * Starts a manual cook: the handler raises the manual-cook toast, then sends a "manual_cook"
 * message over the pipe. It serves CookAndSendRequest through its
 * IRequestHandler<CookAndSendRequest> interface, whatever its own class name.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record CookAndSendRequest : IRequest;

internal class CookAndSendCommandHandler: IRequestHandler<CookAndSendRequest>
{
    private readonly DorriRoUiPipeServer _ipc;
    private readonly Toaster _toaster;

    public CookAndSendCommandHandler(DorriRoUiPipeServer ipc, Toaster toaster)
    {
        _ipc = ipc;
        _toaster = toaster;
    }

    public async Task Handle(CookAndSendRequest request, CancellationToken cancellationToken)
    {
        _toaster.ManualCookStart();
        await _ipc.Write(new IpcMessage { Kind = "manual_cook" }, cancellationToken);
    }
}
