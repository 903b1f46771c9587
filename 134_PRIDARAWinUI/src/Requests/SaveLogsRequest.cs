/*
 * Asks the pipe client to save its logs as a "save_logs" message. Its sole argument is the
 * Downloads folder under the UI process user's profile, such as <profile>\Downloads, worked out
 * each time the request is handled.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record SaveLogsRequest : IRequest;
internal class SaveLogsRequestHandler: IRequestHandler<SaveLogsRequest>
{
    private readonly DorriRoUiPipeServer _ipc;

    public SaveLogsRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(SaveLogsRequest request, CancellationToken cancellationToken)
    {
        await _ipc.Write(new IpcMessage
        {
            Kind = "save_logs",
            Args =
            [
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Downloads")
            ]
        }, cancellationToken);
    }
}
