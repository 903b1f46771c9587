/*
 * Handles the home-page-loaded notification by writing one agent_status IpcMessage through the
 * injected pipe server, passing the caller's cancellation token along.
 */
using MediatR;

using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.Home;

internal class HomePageLoadedEventHandler(DorriRoUiPipeServer ipc) : INotificationHandler<HomePageLoadedEvent>
{
    private readonly DorriRoUiPipeServer _ipc = ipc;

    public async Task Handle(HomePageLoadedEvent notification, CancellationToken cancellationToken)
    {
        // Only Kind is set on this message.
        var message = new IpcMessage { Kind = "agent_status" };
        await _ipc.Write(message, cancellationToken);
    }
}
