/*
 * Flags a watchlist topic when network switch records exceed a per-hour count in enough hours of a
 * lookback window. Start builds the thresholds from the topic's config values and keeps them in
 * _args. Start therefore has to run before Evaluate or WatchlistThresholdString, which both
 * dereference _args. Evaluate walks the window one hour at a time, querying the repository for
 * each hour, and returns as soon as enough hours have crossed the threshold. Stop holds no
 * resources and only completes.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class NetworkSwitchesEvaluator : IWatchlist
{
    private readonly IGenericRepository<NetworkEntity> _repository;
    private NetworkSwitchesEvaluatorArgs? _args;
    private readonly string NAME = "network switches";

    public NetworkSwitchesEvaluator(IGenericRepository<NetworkEntity> repository)
    {
        _repository = repository;
    }

    public Task Start(WatchListProfile.Topic topic)
    {
        _args = new NetworkSwitchesEvaluatorArgs(topic);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        // The window starts DurationHours before the evaluation time; with a DurationHours of 0
        // the loop below never runs and the topic is not violated.
        var timeOffset = context.EvaluationTime - TimeSpan.FromHours(_args!.DurationHours);
        int violationCount = default;

        while (timeOffset < context.EvaluationTime)
        {
            var period = new TimePeriod()
            {
                StartTime = timeOffset,
                EndTime = timeOffset + TimeSpan.FromHours(1)
            };
            // Hours with no records are skipped entirely, so they never count toward the
            // threshold, even when ThresholdValue is 0.
            if(await _repository.GetByPeriod(period, token) is { Count: > 0 } results)
            {
                // The counter only advances for hours at or above ThresholdValue, and those hours
                // need not be consecutive. Example: ThresholdValue 5, ThresholdCycle 2 and hourly
                // counts 6, 2, 7 give a count of 1 after the first hour and 2 after the third,
                // which returns a violation.
                if (results.Count >= _args.ThresholdValue && ++violationCount >= _args.ThresholdCycle)
                {
                    return new WatchlistEvalResult()
                    {
                        Violated = true,
                        TopicId = _args.TopicId
                    };
                }
            }
            timeOffset += TimeSpan.FromHours(1);
        }

        return new WatchlistEvalResult()
        {
            Violated = false,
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

    internal record NetworkSwitchesEvaluatorArgs: EvaluatorArgs
    {
        public int ThresholdValue { get; init; }
        public int ThresholdCycle { get; init; }
        public int DurationHours { get; init; }

        public NetworkSwitchesEvaluatorArgs(WatchListProfile.Topic topic) : base(topic)
        {
            // With fewer than three values all thresholds stay at 0; otherwise the values are read
            // in the order threshold, cycle, duration.
            if (topic.Configs.Values.Length < 3)
                return;
            
            ThresholdValue = topic.Configs.Values[0];
            ThresholdCycle = topic.Configs.Values[1];
            DurationHours = topic.Configs.Values[2];
        }

        public string String(string name)
        {
            return $"{name} exceeds {ThresholdValue} swithces per hour {ThresholdCycle} time(s) in {DurationHours} day(s)";
        }
    }
}
