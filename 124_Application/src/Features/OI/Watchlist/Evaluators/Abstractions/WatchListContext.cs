/*
 * Carries the point in time a watchlist evaluation is run for.
 */
namespace Application.Features.OI.Watchlist.Evaluators.Abstractions;

public record WatchListContext
{
    public DateTimeOffset EvaluationTime { get; set; }
}
