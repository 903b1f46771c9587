/*
 * Defines a per-topic violation result and a MediatR request that carries a list of watchlist
 * results.
 */
using MediatR;

namespace Application.Features.OI.Watchlist.Services;

public record WatchlistEvalResult
{
    public bool Violated { get; init; } = false;
    public int TopicId { get; init; }
    public DateTimeOffset? Violationtime { get; set; } = null;
}
public record WatchlistEvaluatedCommand(List<WatchListResult> Result) : IRequest;
