/*
 * Forwards a request for entities to the pipe client as a bare "get_entities" message with no
 * arguments. Any reply arrives later through the pipe server's read loop, not as this handler's
 * result.
 */
using PRIDARA.WinUI.Services;
namespace PRIDARA.WinUI.Requests;

public record GetEntitiesRequest : IRequest;
internal class GetEntitiesRequestHandler: IRequestHandler<GetEntitiesRequest>
{
    private readonly DorriRoUiPipeServer _ipc;

    public GetEntitiesRequestHandler(DorriRoUiPipeServer ipc)
    {
        _ipc = ipc;
    }

    public async Task Handle(GetEntitiesRequest request, CancellationToken cancellationToken)
    {
        await _ipc.Write(new IpcMessage { Kind = "get_entities" }, cancellationToken);
    }
}
