/*
 * Forwards a search string to the pipe server as an fd_device_search IpcMessage.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Requests;

public record DeviceSearchRequest(string SearchString) : IRequest;

internal class DeviceSearchRequestHandler(DorriRoUiPipeServer ipc) : IRequestHandler<DeviceSearchRequest>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(DeviceSearchRequest request, CancellationToken cancellationToken)
    {
        // Unlike the device requests, the search string goes into Args as is, not serialized to
        // JSON.
        var ipcRequest = new IpcMessage
        {
            Kind = "fd_device_search",
            Args = [request.SearchString]
        };
        
        await _ipc.Write(ipcRequest, cancellationToken);
    }
}
