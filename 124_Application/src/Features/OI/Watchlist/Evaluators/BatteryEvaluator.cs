/*
 * Flags the topic when the most recent battery reading at or before the evaluation time shows a
 * level below the configured threshold.
 */
using Application.Abstractions;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Application.Features.OI.Collection.Abstractions;
using Application.Core.Options.ServerConfigs;

using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class BatteryEvaluator(IGenericRepository<BatteryEntity> repository) : IWatchlist
{
    private IGenericRepository<BatteryEntity> repository = repository;

    private BatteryEvaluatorArgs _args = default!;

    private readonly string NAME = "battery level";

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new BatteryEvaluatorArgs(watchlistArgs);

        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        // Find loads every record up to the evaluation time and MaxBy keeps the newest; with no
        // records MaxBy yields null, and the result is not violated.
        var record = (await repository.Find(it => it.CreatedAt <= context.EvaluationTime, token)).MaxBy(it => it.CreatedAt);
        // Example: a latest level of 15 with a threshold of 20 is violated, while a level of
        // exactly 20 is not.
        var violated = record is not null && record.Level < _args.ThresholdValue;

        return new WatchlistEvalResult()
        {
            TopicId = _args.TopicId,
            Violated = violated
        };
    }

    public string WatchlistThresholdString() => _args.String(NAME);

    public Task Stop() => Task.CompletedTask;
}

internal record BatteryEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }

    public BatteryEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        // Without any config value the threshold stays 0.
        if (topic.Configs.Values.Length < 1)
            return;

        ThresholdValue = topic.Configs.Values [0];
    }

    public string String(string name) => $"{name} below {ThresholdValue}%";
}
