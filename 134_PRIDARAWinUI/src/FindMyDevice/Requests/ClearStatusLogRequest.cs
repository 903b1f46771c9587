/*
 * Sends an fd_clear_log IpcMessage for one Device over the injected pipe server when a
 * ClearStatusLogRequest is dispatched through MediatR; this handler waits for no reply.
 */
using System.Text.Json;
using MediatR;

using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record ClearStatusLogRequest(Device Device) : IRequest;

internal class ClearStatusLogRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<ClearStatusLogRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(ClearStatusLogRequest request, CancellationToken cancellationToken)
    {
       // The device goes as a single JSON string in Args.
       var ipcRequest = new IpcMessage
        {
            Kind = "fd_clear_log",
            Args = [JsonSerializer.Serialize(request.Device)]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }
}
