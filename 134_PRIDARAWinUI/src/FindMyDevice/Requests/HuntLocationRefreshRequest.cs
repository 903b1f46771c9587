/*
 * Writes a refresh_hunt_location IpcMessage, carrying one Device serialized to JSON, to the pipe
 * server whenever a HuntLocationRefreshRequest is sent through MediatR.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record HuntLocationRefreshRequest(Device Device) : IRequest;

internal class HuntLocationRefreshRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<HuntLocationRefreshRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(HuntLocationRefreshRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "refresh_hunt_location",
            Args = [JsonSerializer.Serialize(request.Device)]
        };
        
        // The handler yields no data; it finishes once the write finishes.
        await _ipc.Write(ipcRequest, cancellationToken);
    }
}
