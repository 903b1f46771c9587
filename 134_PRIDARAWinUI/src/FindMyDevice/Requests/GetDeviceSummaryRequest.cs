/*
 * Handles a GetDeviceSummaryRequest by writing an fd_device_summary IpcMessage to the injected
 * pipe server, carrying the Device serialized to JSON as its one argument.
 */
using System.Text.Json;
using MediatR;

using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record GetDeviceSummaryRequest(Device Device) : IRequest;

internal class GetDeviceSummaryRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<GetDeviceSummaryRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(GetDeviceSummaryRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = "fd_device_summary",
            Args = [JsonSerializer.Serialize(request.Device)]
        };
        
        // No result is returned from here; the task ends with the write.
        await _ipc.Write(ipcRequest, cancellationToken);
    }
}
