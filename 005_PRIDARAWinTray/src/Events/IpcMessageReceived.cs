/*
 * Handles a text message that arrives over IPC. It parses the message as JSON, reads the string in
 * its `kind` property, and passes the `data` property to the matching tray action: a toast or
 * banner through the toaster, window flashing, watchlist notifications or a hunt-start notice. If
 * the JSON cannot be parsed or `kind` is missing, the handler logs an error and drops the message.
 * Unknown kinds are ignored without any log entry.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.Extensions.Logging;
using System.Text.Json;
using PRIDARA.WinTray.Models;
using PRIDARA.WinTray.Services;

namespace PRIDARA.WinTray.Events;

internal record IpcMessageReceivedCommand(string Payload) : IRequest;

internal record IpcMessageReceivedCommandHandler : IRequestHandler<IpcMessageReceivedCommand>
{
    private readonly ILogger<IpcMessageReceivedCommandHandler> _logger;
    private readonly Toaster _toaster;
    private readonly ISender _sender;
    private readonly Flasher _flasher;
    private readonly WatchlistNotifier _watchlistNotifier;

    public IpcMessageReceivedCommandHandler(
        ILogger<IpcMessageReceivedCommandHandler> logger,
        Toaster toaster,
        ISender sender,
        Flasher flasher,
        WatchlistNotifier watchlistNotifier)
    {
        _logger = logger;
        _toaster = toaster;
        _sender = sender;
        _flasher = flasher;
        _watchlistNotifier = watchlistNotifier;
    }

    public async Task Handle(IpcMessageReceivedCommand request, CancellationToken cancellationToken)
    {
        JsonDocument payload;
        try
        {
            // Any parse failure ends handling here, so the switch below only ever sees well-formed
            // JSON.
            payload = JsonDocument.Parse(request.Payload);
        }
        catch (Exception ex)
        {
            _logger.LogError("Invalid message received from PRIDARA: {Message}", ex.Message);
            return;
        }
        var root = payload.RootElement;
        if (!root.TryGetProperty("kind", out var kind))
        {
            _logger.LogError("Prop `kind` does not exist!");
            return;
        }
        // A missing `data` is only logged; each case below still deserializes `body` without
        // checking `hasBody`.
        var hasBody = root.TryGetProperty("data", out var body);
        _logger.LogDebug("Payload contains body: {Body}", hasBody);
        _logger.LogDebug("Inferred message type: {Kind}", kind);

        // Kinds not listed here fall through with no action and no log entry.
        switch (kind.ToString())
        {
            case "notify_user":
                var config = body.Deserialize<NotifyConfig>()!;
                // This can only switch flashing on; only a separate flash_action message can pass
                // false to the flasher.
                if (config.Flash)
                    _flasher.Execute(true);

                // The raw integer is cast with no range check: 1 gives TOAST and 2 gives BANNER,
                // while 0 (NONE) or a value such as 5 reaches the error branch.
                switch ((FdNotifyType)config.NotifyType)
                {
                    case FdNotifyType.TOAST:
                        // A toast carries only the message text, while a banner also gets a title;
                        // both are looked up by the same message type.
                        _toaster.SendToastUser(FdAlertMessages.GetAlertMessage(config.MessageType));
                        break;
                    case FdNotifyType.BANNER:
                        _toaster.SendNotifyUser(
                            FdAlertMessages.GetAlertTitles(config.MessageType),
                            FdAlertMessages.GetAlertMessage(config.MessageType));
                        break;
                    default:
                        _logger.LogError("Invalid notification type");
                        break;
                }
                break;
            case "flash_action":
                // Here `data` is a bare JSON boolean, e.g. {"kind":"flash_action","data":false},
                // which is passed straight to the flasher.
                var flashFlag = body.Deserialize<bool>()!;
                _flasher.Execute(flashFlag);
                break;
            case "watchlist_notify":
                // Here `data` must be a JSON array of topic objects.
                var watchlistTopics = body.Deserialize<List<WatchListTopics>>()!;
                _watchlistNotifier.SendNotifications(watchlistTopics);
                break;
            case "fd_hunt_start_notify":
                var findDeviceInfo = body.Deserialize<FindDeviceInfo>()!;
                _toaster.SendHuntStart(findDeviceInfo);
                break;
        }

        // Every branch runs synchronously, so this await only satisfies the async signature.
        await Task.CompletedTask;
    }
}
