/*
 * Turns a check-in request into a toast followed by a "check_in" message on the shared pipe
 * server. The toast still shows when no client is connected, because Write just logs and returns
 * in that case.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record CheckInRequest : IRequest;
internal class CheckInRequestHandler: IRequestHandler<CheckInRequest>
{
    private readonly DorriRoUiPipeServer _ipc;
    private readonly Toaster _toaster;

    public CheckInRequestHandler(DorriRoUiPipeServer ipc, Toaster toaster)
    {
        _ipc = ipc;
        _toaster = toaster;
    }

    public async Task Handle(CheckInRequest request, CancellationToken cancellationToken)
    {
        _toaster.CheckIn();
        await _ipc.Write(new IpcMessage { Kind = "check_in" }, cancellationToken);
    }
}
