/*
 * When MediatR publishes the live view page loaded notification, this sends one live_view_msg
 * message through the injected pipe server.
 */
using MediatR;
using PRIDARA.WinUI.Services;

namespace PRIDARA.WinUI.Pages.LiveView;

internal class LiveViewPageLoadedEventHandler
	: INotificationHandler<LiveViewPageLoadedEvent>
{
	private readonly DorriRoUiPipeServer _ipc;

	public LiveViewPageLoadedEventHandler(DorriRoUiPipeServer ipc)
	{
		_ipc = ipc;
	}

	public async Task Handle(LiveViewPageLoadedEvent notification, CancellationToken cancellationToken)
	{
		var msg = new IpcMessage
		{
			Kind = "live_view_msg"
		};

		// Passes the caller's cancellation token on to the write.
		await _ipc.Write(msg, cancellationToken);
	}
}
