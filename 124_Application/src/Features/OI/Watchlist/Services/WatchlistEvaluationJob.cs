/*
 * Adapts the evaluation service to the job lifecycle: PreRun, Run and PostRun map one-to-one onto
 * Start, Execute and Stop, with no state of its own.
 */
namespace Application.Features.OI.Watchlist.Services;

/// <summary>
/// Delegates the watchlist evaluation cycle to <see cref="WatchlistEvaluationService"/>.
/// </summary>
public sealed class WatchlistEvaluationJob : Abstractions.IJob
{
    private readonly WatchlistEvaluationService _watchlistEvaluationService;

    public WatchlistEvaluationJob(WatchlistEvaluationService watchlistEvaluationService)
    {
        _watchlistEvaluationService = watchlistEvaluationService;
    }

    public Task PreRun() => _watchlistEvaluationService.Start();

    public Task Run() => _watchlistEvaluationService.Execute();

    public Task PostRun() => _watchlistEvaluationService.Stop();
}
