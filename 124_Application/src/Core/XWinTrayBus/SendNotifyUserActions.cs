/*
 * Forwards notify-user configs to the tray and dispatches a beep first when the alarm flag is set.
 * It also listens for tray messages, so that a "stop_actions" message stops all lost-device
 * actions. Each new handler moves the single tray subscription onto itself under a static lock, so
 * the listener always belongs to the most recently constructed instance.
 */
using System;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Contracts.Incoming;
using Application.Features.FMD.Models;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.XWinTrayBus;
public record SendNotifyUserActions(NotifyConfig Config) : IRequest;

internal class SendNotifyUserActionsHandler : IRequestHandler<SendNotifyUserActions>
{
    private readonly IWinTrayConnection _pipe;
    private readonly IActionDispatcher _actionDispatcher;
    /// <summary>
    /// Both this field and _pipe are injected as IWinTrayConnection. Writes go through _pipe, while
    /// the event subscription uses this one.
    /// </summary>
    private readonly IWinTrayConnection _winTrayConnection;
    private readonly ILogger<SendNotifyUserActions> _logger;
    private static readonly object SubscriptionLock = new();
    /// <summary>
    /// This is the instance whose OnDataReceived is currently attached. It is static so that a
    /// later instance can detach it.
    /// </summary>
    private static SendNotifyUserActionsHandler? _subscribedHandler;

    public SendNotifyUserActionsHandler(IWinTrayConnection pipe,
                                        IActionDispatcher actionDispatcher,
                                        IWinTrayConnection winTrayConnection,
                                        ILogger<SendNotifyUserActions> logger)
    {
        _pipe = pipe;
        _actionDispatcher = actionDispatcher;
        _winTrayConnection = winTrayConnection;
        _logger = logger;
        // Subscribed in the constructor; the listener of the previous handler instance is removed
        // so only one stays attached.
        lock (SubscriptionLock)
        {
            if (_subscribedHandler is not null)
            {
                // The listener is removed through the old handler's own connection, because that
                // is where it was added.
                _subscribedHandler._winTrayConnection.DataReceived -= _subscribedHandler.OnDataReceived;
            }
            _winTrayConnection.DataReceived += OnDataReceived;
            _subscribedHandler = this;
        }
    }

    /// <summary>
    /// This runs when the connection raises DataReceived. Exceptions are caught and logged so that
    /// they don't propagate out of the handler.
    /// </summary>
    private void OnDataReceived(object? sender, string e)
    {
        try
        {
            // Tray messages that aren't valid IpcMessage JSON throw here and are logged by the
            // catch.
            var message = System.Text.Json.JsonSerializer.Deserialize<IpcMessage>(e);
            // JSON null and messages of any other kind are ignored.
            if (message is not null && message.Kind == "stop_actions")
            {
                _actionDispatcher.ProcessCommand(LostDeviceAction.StopAll);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to handle tray message");
        }
    }

    public async Task Handle(SendNotifyUserActions request,
        CancellationToken token)
    {
        _logger.LogDebug("{Config}", request.Config.ToString());
        if (request.Config.Alarm)
        {
            // The beep is dispatched before the tray write, so it still happens if the write
            // fails.
            _actionDispatcher.ProcessCommand(LostDeviceAction.Beep);
        }

        var message = new IpcMessage
        {
            Kind = "notify_user",
            Data = request.Config
        };

        await _pipe.Write(message, token);
    }
}
