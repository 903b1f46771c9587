/*
 * Decides whether RAM usage has run too high. After Start stores the thresholds, Evaluate scans
 * the last ThresholdDuration hours in 15-minute slices. For each slice it turns every record's
 * Free and Total into a used percentage, averages them, and counts the slice if the average is
 * above ThresholdValue. It reports a violation once ThresholdCycle slices have counted.
 */
using Application.Abstractions;
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

// ReSharper disable AccessToModifiedClosure

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class MemoryEvaluator(IGenericRepository<RamUsageEntity> repository) : IWatchlist
{
    private MemoryEvaluatorArgs _args;

    private readonly IGenericRepository<RamUsageEntity> _repository = repository;

    private readonly string NAME = "ram usage";

    public Task Start(Topic watchlistArgs)
    {
        _args = new MemoryEvaluatorArgs(watchlistArgs);

        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var startTime = context.EvaluationTime - TimeSpan.FromHours(_args.ThresholdDuration);

        var violationCount = 0;

        while (startTime < context.EvaluationTime)
        {
            var timePeriod = new TimePeriod { StartTime = startTime, EndTime = startTime + TimeSpan.FromMinutes(15) };

            var records = await _repository.GetByPeriod(timePeriod, token);

            // An empty slice still advances startTime before continue; without that step the loop
            // would query the same slice forever.
            if (records.Count < 1)
            {
                startTime += TimeSpan.FromMinutes(15);
                continue;
            }

            // Example: Free 25 of Total 100 gives 75. The long cast drops the fraction of the
            // average, so 80.9 compares as 80 and does not exceed a threshold of 80.
            var avg = (long)records.Average(it => 100 - 100 * it.Free / it.Total);

            if (avg > _args.ThresholdValue)
            {
                violationCount++;
            }

            if (violationCount >= _args.ThresholdCycle)
            {
                return new WatchlistEvalResult { TopicId = _args.TopicId, Violated = true };
            }

            startTime += TimeSpan.FromMinutes(15);
        }

        return new WatchlistEvalResult { TopicId = _args.TopicId, Violated = false };
    }

    public string? WatchlistThresholdString()
    {
        return _args.String(NAME);
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }
}
