/*
 * Receives live view message notifications and dispatches each one by its runtime type to the
 * session controller, holding the shared LiveView lock the whole time. Start, stop, pause and
 * resume change session state and then send a schedule command so live view scheduling follows the
 * change. The other requests only call a controller method. Every message, handled or not, ends
 * with a UI ping command.
 */
using Application.Core.PridaraBus;
using Application.Features.LiveView.Commands;
using Application.Features.LiveView.Contracts.Incoming;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.LiveView;

internal sealed class LiveViewMessageReceivedHandler(
    LiveViewSessionController controller,
    ILogger<LiveViewMessageReceivedHandler> logger,
    ISender sender,
    GlobalLocks locks)
    : INotificationHandler<LiveViewMessageReceived>
{
    public async Task Handle(LiveViewMessageReceived notification, CancellationToken token)
    {
        logger.LogInformation("Handling live view message: {Type}", notification.Message.GetType().Name);

        // The wait happens before the try block. If the token cancels the wait, Release is never
        // reached, so the lock count stays balanced.
        await locks.LiveView.WaitAsync(token);
        try
        {
            await SafeHandle(notification, token);
        }
        finally
        {
            locks.LiveView.Release();
        }
    }

    /// <summary>
    /// A message type with no matching case does nothing inside the switch but still reaches the
    /// ping below.
    /// </summary>
    private async Task SafeHandle(LiveViewMessageReceived notification, CancellationToken token)
    {
        switch (notification.Message)
        {
            case LvStart req:
                // The schedule command is sent only after the session change completes, so
                // scheduling sees the updated set of sessions.
                await controller.AddSession(req);
                await sender.Send(new ScheduleLiveViewCommand(), token);
                break;
            
            case LvStop req:
                await controller.RemoveSession(req);
                await sender.Send(new ScheduleLiveViewCommand(), token);
                break;
            
            case LvPause req:
                // Pause and resume both call the same toggle method. The resulting state depends
                // on the controller and the request, not on which case matched.
                controller.ToggleSessionState(req);
                await sender.Send(new ScheduleLiveViewCommand(), token);
                break;
            
            case LvResume req:
                controller.ToggleSessionState(req);
                await sender.Send(new ScheduleLiveViewCommand(), token);
                break;
            
            case LvGetDeviceDetails req:
                await controller.GetDeviceDetails(req);
                break;
            
            case LvGetTimeSlice req:
                await controller.GetTimeSlice(req);
                break;
            
            case LvSaveSession req:
                await controller.SaveSession(req);
                break;
            
            case LvBuildTable req:
                await controller.GetBuildTable(req);
                break;
            
            case LvGetHover req:
                await controller.GetHoverRequest(req);
                break;
            
            case LvGetSchema req:
                await controller.DiscoverSchema(req);
                break;
            
            case LvGetFeed req:
                await controller.GetFeeds(req);
                break;
            
            case LvNetTest req:
                await controller.GetNetworkResult(req);
                break;
            
            case LvNetTrackStart req:
                controller.HandleNetTrackStart(req);
                break;
            
            case LvNetTrackStop req:
                controller.HandleNetTrackStop(req);
                break;
        }
        
        // This runs for every message, inside the lock, after any controller call has finished.
        await sender.Send(new PingPridaraUiCommand(), token);
    }
}
