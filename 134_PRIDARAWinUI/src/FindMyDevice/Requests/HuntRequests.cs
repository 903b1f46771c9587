/*
 * Writes an IpcMessage whose Kind is the caller's HuntType string, with the device as its one JSON
 * argument.
 */
using System.Text.Json;
using MediatR;
using PRIDARA.WinUI.FindMyDevice.Models;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record HuntRequest(string HuntType, Device Args) : IRequest
{
    /// <summary>
    /// DeviceData starts as Args, but the handler serializes DeviceData, so a with-expression that
    /// sets it changes what is sent.
    /// </summary>
    public Device DeviceData { get; init; } = Args;
}

internal class HuntRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<HuntRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(HuntRequest request, CancellationToken cancellationToken)
    {
        var ipcRequest = new IpcMessage
        {
            Kind = request.HuntType,
            Args = [JsonSerializer.Serialize(request.DeviceData)]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }

}
