/*
 * Decides whether average CPU usage has run too high. Start builds the thresholds from a topic's
 * config values. Evaluate then walks the look-back window in 15-minute slices, asks the repository
 * for each slice's records, and counts slices whose mean Used is above ThresholdPercentage. It
 * reports a violation once that count reaches ThresholdCycle. WatchlistThresholdString describes
 * the rule in words. Start must run before Evaluate or WatchlistThresholdString, since both read
 * _args.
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

public sealed class CpuEvaluator(IGenericRepository<CpuUsageEntity> repository) : IWatchlist
{
    private readonly IGenericRepository<CpuUsageEntity> _repository = repository;

    /// <summary>
    /// Null until Start assigns it.
    /// </summary>
    private CpuEvaluatorArgs _args;

    private readonly string NAME = "cpu usage";

    public Task Start(Topic topic)
    {
        _args = new CpuEvaluatorArgs(topic);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        // With DurationHours 2 the window holds eight 15-minute slices, and a violation needs
        // ThresholdCycle of them to be above the threshold.
        var startTime = context.EvaluationTime - TimeSpan.FromHours(_args.DurationHours);

        var interval = TimeSpan.FromMinutes(15);

        var violationCount = 0;

        // Counted slices need not be adjacent, and slices without records neither add to the count
        // nor reset it.
        while (startTime < context.EvaluationTime)
        {
            var timePeriod = new TimePeriod { StartTime = startTime, EndTime = startTime + interval };

            var records = await _repository.GetByPeriod(timePeriod, token);

            if (records.Count > 0)
            {
                if (records.Average(x => x.Used) > _args.ThresholdPercentage)
                {
                    violationCount++;
                }

                if (violationCount >= _args.ThresholdCycle)
                {
                    return new WatchlistEvalResult { Violated = true, TopicId = _args.TopicId };
                }
            }

            startTime += interval;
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
}
