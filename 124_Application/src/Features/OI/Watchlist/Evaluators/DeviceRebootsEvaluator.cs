/*
 * Checks for runs of days with too many device reboots. Start turns a topic into
 * DeviceRebootsEvaluatorArgs. Evaluate loads every reboot record from the last ThresholdDuration
 * days in one query and groups the records by calendar date. It walks the dates in ascending
 * order, tracking the length of the current run of adjacent dates that each exceed ThresholdValue.
 * A run that reaches ThresholdDuration days marks a violation.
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

public sealed class DeviceRebootsEvaluator(IGenericRepository<RebootEntity> repository) : IWatchlist
{
    private DeviceRebootsEvaluatorArgs _args = null!;

    private readonly IGenericRepository<RebootEntity> _repository = repository;

    private const string NAME = "device reboot";

    public Task Start(Topic watchlistArgs)
    {
        _args = new DeviceRebootsEvaluatorArgs(watchlistArgs);
        return Task.CompletedTask;
    }

    public async Task<WatchlistEvalResult> Evaluate(WatchListContext context, CancellationToken token)
    {
        // The window reaches back whole days from the evaluation moment, so its first calendar
        // date is partial unless EvaluationTime falls at midnight.
        var startTime = context.EvaluationTime - TimeSpan.FromDays(_args.ThresholdDuration);

        var timePeriod = new TimePeriod { StartTime = startTime, EndTime = context.EvaluationTime };
        
        var records = await _repository.GetByPeriod(timePeriod, token);

        if (records.Count == 0)
        {
            return new WatchlistEvalResult { TopicId = _args.TopicId, Violated = false };
        }

        // Count consecutive days whose reboot count exceeds ThresholdValue
        var consecutiveViolations = 0;
        // previousDay and consecutiveViolations are captured and changed by the Any lambda, which
        // is why the closure warning is disabled. The lambda relies on Any visiting the ordered
        // days one at a time and stopping at the first true.
        DateTime? previousDay = null;

        // Days with no reboots produce no group, so a gap between groups breaks a run. Violating
        // days on either side of a silent day do not count as consecutive.
        var violated = records
            .GroupBy(it => it.RebootTime.Date)
            .OrderBy(g => g.Key)
            .Select(g => (Day: g.Key, IsViolation: g.Count() > _args.ThresholdValue))
            .Any(day =>
            {
                var adjacent = previousDay.HasValue && day.Day == previousDay.Value.AddDays(1);
                previousDay = day.Day;
                var isViolation = day.IsViolation;
                if (!adjacent) consecutiveViolations = 0;
                // Example with ThresholdValue 2 and ThresholdDuration 3: three successive days
                // with 3, 4 and 5 reboots give runs of 1, 2 and 3, and Any stops with true. A day
                // with only 2 reboots sets the run back to 0.
                consecutiveViolations = isViolation ? consecutiveViolations + 1 : 0;
                return consecutiveViolations >= _args.ThresholdDuration;
            });

        return new WatchlistEvalResult
        {
            TopicId = _args.TopicId,
            Violated = violated
        };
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
