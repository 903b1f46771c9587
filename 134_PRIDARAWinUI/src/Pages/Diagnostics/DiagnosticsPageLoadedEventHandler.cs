/*
 * Each time this notification is published, the handler writes an IpcMessage of kind
 * "diagnostics_report" through the injected pipe server and passes cancellation along.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.Diagnostics;

internal class DiagnosticsPageLoadedEventHandler(DorriRoUiPipeServer ipc) : INotificationHandler<DiagnosticsPageLoadedEvent>
{
    public async Task Handle(DiagnosticsPageLoadedEvent notification, CancellationToken cancellationToken)
    {
        var message = new IpcMessage { Kind = "diagnostics_report" };
        await ipc.Write(message, cancellationToken);
    }
}
