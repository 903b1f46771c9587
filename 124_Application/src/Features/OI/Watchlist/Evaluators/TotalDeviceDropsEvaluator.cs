/*
 * Flags a watchlist topic when the number of device drop records in a lookback window reaches a
 * threshold. Start builds the threshold and the window length from the topic's config values into
 * _args. Evaluate and WatchlistThresholdString both dereference _args, so Start runs first.
 * Evaluate issues a single repository query for the window and compares the record count against
 * the threshold.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class TotalDeviceDropsEvaluator : IWatchlist
{
    private readonly IGenericRepository<DeviceDropEntity> _repository;
    private TotalDeviceDropsEvaluatorArgs? _args;
    private readonly string NAME = "total device drops";

    public TotalDeviceDropsEvaluator(IGenericRepository<DeviceDropEntity> repository)
    {
        _repository = repository;
    }

    public Task Start(WatchListProfile.Topic watchlistArgs)
    {
        _args = new TotalDeviceDropsEvaluatorArgs(watchlistArgs);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var from = context.EvaluationTime - TimeSpan.FromHours(_args!.DurationHours);
        var period = new TimePeriod
        {
            StartTime = from,
            EndTime = context.EvaluationTime
        };
        var results = await _repository.GetByPeriod(period, token);

        // The comparison is inclusive: ThresholdValue 3 with three records is a violation, and a
        // ThresholdValue of 0 makes every evaluation a violation.
        return new WatchlistEvalResult()
        {
            Violated = results.Count >= _args.ThresholdValue,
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

    internal record TotalDeviceDropsEvaluatorArgs: EvaluatorArgs
    {
        public int ThresholdValue { get; init; }
        public int DurationHours { get; init; }

        public TotalDeviceDropsEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
        {
            // With fewer than two values both settings stay 0; otherwise the first value is the
            // threshold and the second is the window length in hours.
            if (topic.Configs.Values.Length < 2)
                return;

            ThresholdValue = topic.Configs.Values[0];
            DurationHours = topic.Configs.Values[1];
        }

        public string String(string name)
        {
            return $"{name} exceeds {ThresholdValue} drop(s) in {DurationHours} day(s)";
        }
    }
}
