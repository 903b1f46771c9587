/*
 * Flags a watchlist topic when storage usage stays above a percentage for a run of consecutive
 * readings within a lookback window. Start builds the thresholds from the topic's config values
 * into _args, which Evaluate and WatchlistThresholdString need. Evaluate fetches all usage records
 * for the window in one query and converts each through StorageInfoExtensions.FromEntity. It then
 * counts consecutive readings over the threshold in the order the repository returns them.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;
using Domain.ValueObjects;
using static Domain.Extensions.StorageInfoExtensions;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class StorageEvaluator : IWatchlist
{
    private readonly IGenericRepository<StorageUsageEntity> _repository;
    private StorageEvaluatorArgs? _args;
    private readonly string NAME = "storage usage";

    public StorageEvaluator(IGenericRepository<StorageUsageEntity> repository)
    {
        _repository = repository;
    }

    public Task Start(WatchListProfile.Topic topic)
    {
        _args = new StorageEvaluatorArgs(topic);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var offset = context.EvaluationTime - TimeSpan.FromHours(_args!.DurationHours);
        TimePeriod period = new TimePeriod
        {
            StartTime = offset,
            EndTime = context.EvaluationTime
        };

        var entities = await _repository.GetByPeriod(period, token);
        int consecutiveNumber = 0;
        // A reading at or below the threshold resets the run. Example: ThresholdPercentage 80,
        // ThresholdCycle 3 and readings 85, 90, 70, 81, 82, 95 give runs of 1, 2, 0, 1, 2, 3,
        // stopping at the sixth reading with a violation.
        foreach (var storageInfo in entities.Select(x => Domain.Extensions.StorageInfoExtensions.FromEntity(x)))
        {
            if (storageInfo.UsedPercentage > _args.ThresholdPercentage)
            {
                ++consecutiveNumber;
                if (consecutiveNumber >= _args.ThresholdCycle)
                    break;
            }
            else
            {
                consecutiveNumber = 0;
            }
        }

        // The result is read from the final run length, which is why the loop breaks instead of
        // continuing. A ThresholdCycle of 0, as left by fewer than three config values, always
        // reports a violation.
        return new WatchlistEvalResult()
        {
            Violated = consecutiveNumber >= _args.ThresholdCycle,
            TopicId = _args.TopicId
        };
    }

    public string WatchlistThresholdString()
    {
        return _args!.String(NAME);
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }
}

internal record StorageEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdPercentage { get; init; }
    public int ThresholdCycle { get; init; }
    public int DurationHours { get; init; }

    public StorageEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
    {
        if (topic.Configs.Values.Length < 3)
            return;
        
        ThresholdPercentage = topic.Configs.Values[0];
        ThresholdCycle = topic.Configs.Values[1];
        DurationHours = topic.Configs.Values[2];
    }

    public string String(string name)
    {
        return $"{name} exceeds {ThresholdPercentage}% consecutively {ThresholdCycle} times in {DurationHours} hour(s)";
    }
}
