/*
 * When the select-device page reports that it has loaded, its handler writes an IpcMessage of kind
 * "lost_device_list" through the pipe server, passing on the caller's cancellation token.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.FindMyDevice.Pages.SelectDevice;

internal record SelectDevicePageLoadedEvent : INotification;

internal class SelectDevicePageLoadedEventHandler : INotificationHandler<SelectDevicePageLoadedEvent>
{
    private readonly DorriRoUiPipeServer _ipc;

    public SelectDevicePageLoadedEventHandler(DorriRoUiPipeServer ipc)
    {
        this._ipc = ipc;
    }

    public async Task Handle(SelectDevicePageLoadedEvent notification, CancellationToken cancellationToken)
    {
        var message = new IpcMessage { Kind = "lost_device_list" };
        await _ipc.Write(message, cancellationToken);
    }
}
