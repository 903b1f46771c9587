/*
 * Counts the one-hour slices in which the battery level fell by more than a set amount, and
 * reports a violation once enough such hours are found. After Start builds the thresholds,
 * Evaluate walks forward from the start of the window to the evaluation time. It queries the
 * repository once per hour and stops early at the hour that reaches the count. ThresholdDuration
 * plays two roles: the window reaches back that many days, and the same number is the count of
 * violating hours needed.
 */
using Application.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Application.Features.OI.Collection.Abstractions;
using Application.Core.Options.ServerConfigs;

using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class BatteryDischargeEvaluator(IGenericRepository<BatteryEntity> repository) : IWatchlist
{
    private IGenericRepository<BatteryEntity> repository = repository;

    private BatteryDischargeEvaluatorArgs _args = default!;

    private readonly string NAME = "battery discharge";

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new BatteryDischargeEvaluatorArgs(watchlistArgs);

        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var timeOffset = context.EvaluationTime - TimeSpan.FromDays(_args.ThresholdDuration);
        var interval = TimeSpan.FromHours(1);

        var violatedHours = 0;

        // The violating hours need not be consecutive; for a ThresholdDuration of 3 the loop scans
        // 72 slices and succeeds at the third slice that shows a large drop.
        while (timeOffset < context.EvaluationTime)
        {
            var timePeriod = new TimePeriod()
            {
                StartTime = timeOffset,
                EndTime = timeOffset + interval,
            };

            var lastRecords = await repository.GetByPeriod(timePeriod, token);

            // A slice with fewer than two readings cannot show a drop, so it is skipped and adds
            // nothing to the count.
            if (lastRecords.Count < 2)
            {
                timeOffset += TimeSpan.FromHours(1);
                continue;
            }

            // Each one-hour slice is compared on first minus last level against ThresholdValue.
            // Dropping 10 within the hour with a threshold of 3 counts as violated.
            if ((lastRecords.First().Level - lastRecords.Last().Level) > _args.ThresholdValue)
            {
                violatedHours++;

                if (violatedHours >= _args.ThresholdDuration)
                {
                    return new WatchlistEvalResult()
                    {
                        TopicId = _args.TopicId,
                        Violated = true
                    };
                }
            }

            timeOffset += TimeSpan.FromHours(1);
        }

        // Reached when the whole window has been scanned, including when ThresholdDuration is 0
        // and the loop never runs.
        return new WatchlistEvalResult()
        {
            TopicId = _args.TopicId,
            Violated = false
        };
    }

    public string WatchlistThresholdString() => _args.String(NAME);

    public Task Stop() => Task.CompletedTask;
}

internal record BatteryDischargeEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdDuration { get; }

    public BatteryDischargeEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        if (topic.Configs.Values.Length < 2)
            return;

        ThresholdValue = topic.Configs.Values [0];
        ThresholdDuration = topic.Configs.Values [1];
    }

    public string String(string name) => $"{name} exceeds {ThresholdValue}% per hour for {ThresholdDuration} hours";
}
