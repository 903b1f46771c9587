/*
 * Asks the pipe client for database contents as a "get_db" message whose single argument is the
 * entity name. The record defaults that name to an empty string, which is still sent as one
 * argument.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record RefreshDbCommand(string Entity = "") : IRequest;
internal class RefreshDbCommandHandler: IRequestHandler<RefreshDbCommand>
{
    private readonly DorriRoUiPipeServer _ipc;

    public RefreshDbCommandHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(RefreshDbCommand request, CancellationToken cancellationToken)
    {
        await _ipc.Write(new IpcMessage { Kind = "get_db", Args = [request.Entity] }, cancellationToken);
    }
}
