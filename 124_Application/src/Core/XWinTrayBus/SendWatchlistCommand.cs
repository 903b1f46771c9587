/*
 * Wraps watchlist topic results in a watchlist-notify IPC message and writes it to the tray
 * connection.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.PridaraBus.Models;
using Application.Features.OI.Watchlist.Services;
using MediatR;

namespace Application.Core.XWinTrayBus;
public record SendWatchlistCommand : IRequest
{
    /// <summary>
    /// Results must be set when the command is created. It is not enumerated here; it goes into the
    /// message data unchanged.
    /// </summary>
    public required IEnumerable<WatchListTopic> Results { get; set; }
}

internal class SendWatchlistCommandHandler : IRequestHandler<SendWatchlistCommand>
{
    private readonly IWinTrayConnection _pipe;
    public SendWatchlistCommandHandler(IWinTrayConnection pipe)
    {
        _pipe = pipe;
    }

    public async Task Handle(SendWatchlistCommand request,
        CancellationToken token)
    {

        var message = new IpcMessage
        {
            Kind = WinTrayXmsgKind.WATCHLIST_NOTIFY,
            Data = request.Results
        };

        await _pipe.Write(message, token);
    }
}
