/*
 * Flags hours with too many device drops. Start builds the nested args record from a topic.
 * Evaluate queries the repository once per hour of the DurationHours window and counts hours whose
 * record count is above ThresholdValue. It returns a violation as soon as that count reaches
 * ThresholdCycle, and otherwise reports none once the window ends. Counted hours need not be
 * consecutive.
 */
using Application.Abstractions;
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class HourlyDeviceDropsEvaluator(IGenericRepository<DeviceDropEntity> repository) : IWatchlist
{
    private readonly IGenericRepository<DeviceDropEntity> _repository = repository;

    private HourlyDeviceDropsEvaluatorArgs _args = null!;

    private readonly string NAME = "hourly device drops";

    public Task Start(Topic watchlistArgs)
    {
        _args = new HourlyDeviceDropsEvaluatorArgs(watchlistArgs);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        var startTime = context.EvaluationTime - TimeSpan.FromHours(_args.DurationHours);

        var interval = TimeSpan.FromHours(1);

        var hourViolationCount = 0;

        while (startTime < context.EvaluationTime)
        {
            var records = await _repository.GetByPeriod(new() { StartTime = startTime, EndTime = startTime + interval }, token);

            // The increment comes after the short-circuit tests, so hourViolationCount grows only
            // for hours over the threshold. Example with ThresholdValue 5 and ThresholdCycle 2:
            // hours with 6, 3 and 7 drops give counts of 1, 1 and 2, so Evaluate returns on the
            // third hour.
            if (records.Count > 0 && records.Count > _args.ThresholdValue && ++hourViolationCount >= _args.ThresholdCycle)
            {
                return new WatchlistEvalResult { Violated = true, TopicId = _args.TopicId };
            }

            startTime += TimeSpan.FromHours(1);
        }

        return new WatchlistEvalResult { Violated = false, TopicId = _args.TopicId };
    }

    public string? WatchlistThresholdString()
    {
        return _args.String(NAME);
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }

    /// <summary>
    /// Thresholds read by position from config values: drops per hour, number of hours needed, and
    /// window length. Fewer than three values leave all of them at 0, and a DurationHours of 0
    /// skips the loop.
    /// </summary>
    internal record HourlyDeviceDropsEvaluatorArgs : EvaluatorArgs
    {
        public int ThresholdValue { get; init; }
        public int ThresholdCycle { get; init; }
        public int DurationHours { get; init; }

        public HourlyDeviceDropsEvaluatorArgs(Topic topic)
            : base(topic)
        {
            if (topic.Configs.Values.Length < 3)
            {
                return;
            }

            ThresholdValue = topic.Configs.Values[0];
            ThresholdCycle = topic.Configs.Values[1];
            DurationHours = topic.Configs.Values[2];
        }

        public string String(string name)
        {
            return $"{name} exceeds {ThresholdValue} drop(s) per hour {ThresholdCycle} time(s) in {DurationHours} day(s)";
        }
    }
}
