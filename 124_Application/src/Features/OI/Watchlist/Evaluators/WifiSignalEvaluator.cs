/*
 * Checks whether Wi-Fi signal reports stayed under a threshold for long enough within a recent
 * window. Start turns a Topic into thresholds and must run before Evaluate or
 * WatchlistThresholdString, because both read them. Evaluate loads the window's reports and scans
 * them, in the order returned, for a long enough run of weak readings.
 */
using Application.Abstractions;
using static Application.Core.Options.ServerConfigs.WatchListProfile;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook;
using Application.Features.OI.Watchlist.Evaluators.Abstractions;
using Application.Features.OI.Watchlist.Services;
using Domain.Entities;

namespace Application.Features.OI.Watchlist.Evaluators;

public sealed class WifiSignalEvaluator : IWatchlist
{
    private IGenericRepository<WifiEntity> _repository;
    private WifiSignalEvaluatorArgs _args;
    private readonly string NAME;

    public WifiSignalEvaluator(IGenericRepository<WifiEntity> repository)
    {
        _repository = repository;
        NAME = "wifi signal";
    }

    public Task Start(Topic watchlistArgs)
    {
        _args = new WifiSignalEvaluatorArgs(watchlistArgs);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        // The window covers ThresholdDuration hours ending at the evaluation time.
        var startTime = context.EvaluationTime - TimeSpan.FromHours(_args.ThresholdDuration);
        var timePeriod = new TimePeriod {StartTime = startTime, EndTime = context.EvaluationTime};
        var reports = await _repository.GetByPeriod(timePeriod, token);

        var duration = TimeSpan.Zero;
        var firstTime = DateTimeOffset.MinValue;
        foreach (var report in reports)
        {
            // A report counts as weak when its signal strength times 25 is below ThresholdValue,
            // unless its Bssid is NO_WIFI.
            var violates = report.SignalStrength * 25 < _args.ThresholdValue && report.Bssid != "NO_WIFI";
            if (violates)
            {
                // A run's length is measured from its first weak report. For example, with
                // ThresholdCycle 10, weak reports at 0, 4 and 10 minutes give a length of 10 and a
                // violation.
                firstTime = firstTime == DateTimeOffset.MinValue ? report.CreatedAt : firstTime;
                duration = report.CreatedAt - firstTime;
            }
            else
            {
                // A strong report ends a run that already has length and counts its own time
                // toward it. A lone weak report has zero length, so it is not extended.
                if (duration != TimeSpan.Zero)
                    duration = report.CreatedAt - firstTime;
            }

            if (duration >= TimeSpan.FromMinutes(_args.ThresholdCycle))
                return new WatchlistEvalResult {TopicId = _args.TopicId, Violated = true};

            if (violates)
                continue;

            // Reached only after a non-weak report, which resets the run.
            duration = TimeSpan.Zero;
            firstTime = DateTimeOffset.MinValue;
        }

        return new WatchlistEvalResult {TopicId = _args.TopicId, Violated = false};
    }

    public string WatchlistThresholdString()
    {
        return _args.String(NAME);
    }

    public Task Stop()
    {
        return Task.CompletedTask;
    }
}

internal record WifiSignalEvaluatorArgs : EvaluatorArgs
{
    public int ThresholdValue { get; }
    public int ThresholdCycle { get; }
    public int ThresholdDuration { get; }

    public WifiSignalEvaluatorArgs(Topic topic) : base(topic)
    {
        // With fewer than three config values, all thresholds stay zero.
        if (topic.Configs.Values.Length < 3)
            return;

        ThresholdValue = topic.Configs.Values[0];
        ThresholdCycle = topic.Configs.Values[1];
        ThresholdDuration = topic.Configs.Values[2];
    }

    public string String(string name)
    {
        return
            $"{name} below {ThresholdValue}% for {ThresholdCycle} minutes in {ThresholdDuration} hour(s)";
    }
}
