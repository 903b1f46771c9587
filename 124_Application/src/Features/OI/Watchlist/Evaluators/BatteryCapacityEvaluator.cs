/*
 * Checks whether the battery's recorded health has stayed under a percentage of its design
 * capacity throughout a configured number of days. Start must run first: it builds the thresholds
 * from the topic configuration that Evaluate and WatchlistThresholdString read, and until then
 * _args is null. Evaluate loads the battery records for the window and reads the design capacity
 * from the first item the external source yields. It reports a violation only when every record in
 * the window is below the threshold.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Application.Core.Options.ServerConfigs;

using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class BatteryCapacityEvaluator(
    IGenericRepository<BatteryEntity> repository,
    IExternalApi<BatteryInfo> batteryInfo) : IWatchlist
{
    private IGenericRepository<BatteryEntity> repository = repository;
    private IExternalApi<BatteryInfo> batteryInfo = batteryInfo;
    private BatteryCapacityEvaluatorArgs _args = default!;

    public string NAME = "battery capacity";

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new BatteryCapacityEvaluatorArgs(watchlistArgs);

        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var timePeriod = new TimePeriod()
        {
            StartTime = context.EvaluationTime - TimeSpan.FromDays(_args.ThresholdDuration),
            EndTime = context.EvaluationTime,
        };

        var lastRecords = await repository.GetByPeriod(timePeriod, token);
        var systemBatteryInfo = await batteryInfo.Fetch().FirstOrDefaultAsync(token);

        // The empty check matters because All returns true for an empty sequence, so without it a
        // window with no records would be reported as violated.
        if (lastRecords is null || lastRecords.Count == 0 || systemBatteryInfo is null)
        {
            return new WatchlistEvalResult()
            {
                TopicId = _args.TopicId,
                Violated = false
            };
        }

        var fullCapacity = systemBatteryInfo.DesignCapacity;

        // A zero or negative design capacity would divide by zero or give meaningless percentages,
        // so the topic is reported as not violated.
        if (fullCapacity <= 0)
        {
            return new WatchlistEvalResult()
            {
                TopicId = _args.TopicId,
                Violated = false
            };
        }

        // Example: a health of 4200 against a design capacity of 5000 gives 84, which is below a
        // threshold of 85; a single record at or above the threshold clears the topic.
        bool violated = lastRecords.All(x => ((x.Health * 100) / fullCapacity) < _args.ThresholdValue);

        return new WatchlistEvalResult()
        {
            TopicId = _args.TopicId,
            Violated = violated
        };
    }

    public string WatchlistThresholdString() => _args.String(NAME);

    public Task Stop() => Task.CompletedTask;
}

internal record BatteryCapacityEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdDuration { get; }

    public BatteryCapacityEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        // With fewer than two config values both thresholds stay 0, so the window has zero length.
        if (topic.Configs.Values.Length < 2)
            return;

        ThresholdValue = topic.Configs.Values [0];
        ThresholdDuration = topic.Configs.Values [1];
    }

    public string String(string name) => $"{name} below {ThresholdValue}% for {ThresholdDuration} day(s)";
}
