/*
 * Decides whether an incoming hunt start can be accepted, using the session data saved under
 * "last_session_data" and the find session cache. If it is accepted, the lost-device count goes up
 * and the hunting device is forwarded to the tray. Otherwise the same hunt-start object is marked
 * as an error and sent back through the find messenger.
 */
using System.Text.Json;
using Application.Abstractions;
using Application.Core.PridaraBus;
using Application.Core.PridaraBus.Models;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Core.XWinTrayBus;

public record SendHuntStartCommand(FindHuntStart HuntStart) : IRequest;

internal class SendHuntStartCommandHandler : IRequestHandler<SendHuntStartCommand>
{
    private readonly IWinTrayConnection _pipe;
    private readonly FindSessionCache _cache;
    private readonly ILogger<SendHuntStartCommand> _logger;
    private readonly FindCommMessenger _comm;
    private readonly IKeyValueStore _dataStore;
    private readonly ISender _sender;

    public SendHuntStartCommandHandler(IWinTrayConnection pipe,
        FindSessionCache cache, ILogger<SendHuntStartCommand> logger,
        FindCommMessenger comm,
        IKeyValueStore dataStore,
        ISender sender
    )
    {
        _pipe = pipe;
        _cache = cache;
        _logger = logger;
        _comm = comm;
        _dataStore = dataStore;
        _sender = sender;
    }

    public async Task Handle(SendHuntStartCommand request,
        CancellationToken cancellationToken)
    {

        // A missing entry becomes an empty string, so empty or whitespace-only text leaves
        // sessionData null and skips deserialization.
        var dataStoreResult = await _dataStore.Get("last_session_data", cancellationToken) ?? string.Empty;
        SessionData? sessionData = string.IsNullOrWhiteSpace(dataStoreResult) ? null :
                                        JsonSerializer.Deserialize<PridaraBus.Models.SessionData>(dataStoreResult);

        var shouldAcceptHunt = false;
        // With no session data or a zero expiry, only the cache decides. A session with a non-zero
        // expiry skips the cache entirely.
        if (sessionData is null || sessionData.ExpireTime == 0) // This is a valid value for no expiry
        {
            if (_cache.CanAcceptHuntRequest())
            {
                shouldAcceptHunt = true;
            }
        }
        // Account hunt lets a hunt through that was not already accepted, and it first sends a
        // FindDevSessionsRequest before the tray is notified.
        if (!shouldAcceptHunt && sessionData is not null && sessionData.IsAccountHuntEnabled)
        {
            shouldAcceptHunt = true;
            await _sender.Send(new FindDevSessionsRequest(), cancellationToken);
        }

        if (shouldAcceptHunt)
        {
            // The counter rises once for each accepted hunt.
            _cache.LostDevicesCount++;
            var message = new IpcMessage
            {
                Kind = WinTrayXmsgKind.FD_HUNT_START_NOTIFY,
                Data = request.HuntStart.HuntingDevice
            };
            await _pipe.Write(message, cancellationToken);
        }
        else
        {
            _logger.LogDebug("Hunt not allowed");
            // Send Error Message
            request.HuntStart.Status = "error";
            // The status and error code are written onto the incoming request object itself, which
            // is then sent back.
            request.HuntStart.Error = 1;
            await _comm.SendFindMessage(request.HuntStart);
        }
    }
}
