/*
 * Maps an AddLostDeviceRequest sent through MediatR to an add_lost_device IpcMessage and writes it
 * to the pipe server injected into the handler.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record AddLostDeviceRequest(Device Device) : IRequest;

internal class AddLostDeviceRequestHandler(DorriRoUiPipeServer pipe) : IRequestHandler<AddLostDeviceRequest>
{
    private readonly DorriRoUiPipeServer _pipe = pipe;

    public async Task Handle(AddLostDeviceRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "add_lost_device",
            Args = [JsonSerializer.Serialize(request.Device)]
        };
        
        // Nothing is read back here; the task finishes when the write does.
        await _pipe.Write(ipcRequest, cancellationToken);
    }
}
