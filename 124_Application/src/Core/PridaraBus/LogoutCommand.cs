/*
 * On logout, overwrites "last_session_data" with a default SessionData serialized as JSON. It then
 * sends SendAgentStatusCommand and clears the manually added sessions from the find-session cache.
 */
using Application.Core.PridaraBus.Models;
using MediatR;
using Application.Features.FMD.Cache;
using Application.Abstractions;
using System.Threading.Tasks;
using System.Text.Json;

namespace Application.Core.PridaraBus;

public record LogoutCommand : IRequest;

internal class LogoutCommandHandler(IKeyValueStore keyValueStore, ISender sender, FindSessionCache cache) : IRequestHandler<LogoutCommand>
{
    private readonly IKeyValueStore _keyValueStore = keyValueStore;
    private readonly ISender _sender = sender;
    private readonly FindSessionCache _cache = cache;

    public async Task Handle(LogoutCommand request, CancellationToken cancellationToken)
    {
        await _keyValueStore.Set("last_session_data", JsonSerializer.Serialize(new SessionData()), cancellationToken);

        // The steps are awaited in turn, so if this send throws, the cache is not cleared.
        await _sender.Send(new SendAgentStatusCommand(), cancellationToken);

        _cache.RemoveAllManuallyAddedSessions();
    }
}
