/*
 * Sends a hunt_info IpcMessage for one Device over the injected pipe server when a
 * SendFindHuntInfoRequest is dispatched through MediatR.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record SendFindHuntInfoRequest(Device Device) : IRequest;

internal class SendFindHuntInfoRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<SendFindHuntInfoRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(SendFindHuntInfoRequest request, CancellationToken cancellationToken)
    {
        // The Device is serialized to JSON and placed as the only entry in Args.
        var ipcRequest = new IpcMessage
        {
            Kind = "hunt_info",
            Args = [JsonSerializer.Serialize(request.Device)]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }

}
