/*
 * Looks for a continuous run of weak cellular readings lasting at least ThresholdCycle minutes
 * within the last ThresholdDuration hours. Evaluate loads the readings for that window and walks
 * them in the order returned, tracking when the current weak run began and how long it has lasted.
 * It returns violated at the first run that reaches the cycle length, and otherwise reports no
 * violation.
 */
using Application.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Application.Features.OI.Collection.Abstractions;
using Application.Core.Options.ServerConfigs;

using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class CellularSignalEvaluator(IGenericRepository<CellularSignalEntity> repository) : IWatchlist
{
    private IGenericRepository<CellularSignalEntity> repository = repository;

    private CellularSignalEvaluatorArgs _args = default!;

    private readonly string NAME = "cellular signal";

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new CellularSignalEvaluatorArgs(watchlistArgs);

        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var timeStart = context.EvaluationTime - TimeSpan.FromHours(_args.ThresholdDuration);
        var timePeriod = new TimePeriod()
        {
            StartTime = timeStart,
            EndTime = context.EvaluationTime,
        };

        var lastRecords = await repository.GetByPeriod(timePeriod, token);

        TimeSpan diff = TimeSpan.Zero;
        DateTimeOffset start = DateTimeOffset.MinValue;

        foreach (var it in lastRecords)
        {
            // SignalStrength is multiplied by 25 before it is compared with the percentage
            // threshold, so a strength of 2 gives 50 and counts as weak under a threshold of 60;
            // readings whose carrier is NO_CARRIER never count as weak.
            bool weakSignal = it.SignalStrength * 25 < _args.ThresholdValue
                && it.Carrier != "NO_CARRIER";

            if (weakSignal)
            {
                // start holds the time of the first weak reading in the current run, and MinValue
                // means no run is open.
                start = start == DateTimeOffset.MinValue ? it.CreatedAt : start;
                diff = it.CreatedAt - start;
            }
            else if (diff != TimeSpan.Zero)
            {
                // The first non-weak reading after a run extends the run to its own time before
                // the check below: weak readings at 10:00 and 10:05 followed by a strong one at
                // 10:12 measure 12 minutes and meet a 10-minute cycle. A run whose diff is still
                // zero, such as a single weak reading, is not extended.
                diff = it.CreatedAt - start;
            }

            if (diff >= TimeSpan.FromMinutes(_args.ThresholdCycle))
            {
                return new WatchlistEvalResult()
                {
                    TopicId = _args.TopicId,
                    Violated = true
                };
            }

            // The reset comes after the check, so the time of the closing reading still counts
            // toward the run it ends.
            if (!weakSignal)
            {
                diff = TimeSpan.Zero;
                start = DateTimeOffset.MinValue;
            }
        }

        return new WatchlistEvalResult()
        {
            TopicId = _args.TopicId,
            Violated = false
        };
    }

    public string WatchlistThresholdString() => _args.String(NAME);

    public Task Stop() => Task.CompletedTask;
}

internal record CellularSignalEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdCycle { get; }
    public int ThresholdDuration { get; }

    public CellularSignalEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        if (topic.Configs.Values.Length < 3)
            return;

        ThresholdValue = topic.Configs.Values [0];
        ThresholdCycle = topic.Configs.Values [1];
        ThresholdDuration = topic.Configs.Values [2];
    }

    public string String(string name) => $"{name} below {ThresholdValue}% for {ThresholdCycle} minutes in {ThresholdDuration} hour(s)";
}
