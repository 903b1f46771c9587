/*
 * Runs recurring jobs. Each scheduled job type gets a timer that pushes a job factory into a
 * bounded channel on every tick. Execute drains that channel and runs each job in its own DI scope
 * on the thread pool. Timers and periods are keyed by the job type's name, so scheduling a type
 * again replaces its timer. Queued jobs run only while Execute is looping, and a wake event
 * re-arms every timer against its period.
 */
using System.Collections.Concurrent;
using System.Threading.Channels;

using Application.Abstractions;

using Domain.Enums;
using Domain.Extensions;

using Humanizer;

using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace Infrastructure.Services;

// This will be singleton
internal sealed class JobScheduler : ITaskScheduler
{
    private readonly ILogger<JobScheduler> _logger;
    private readonly IServiceProvider _sp;

    /// <summary>
    /// Capacity is 10; when the channel is full, TryWrite in a timer callback returns false and
    /// that tick is dropped rather than waited on.
    /// </summary>
    private readonly Channel<Func<IServiceProvider, IJob>> _queue = Channel.CreateBounded<Func<IServiceProvider, IJob>>(
        new BoundedChannelOptions(10) { SingleWriter = true, SingleReader = true });

    private readonly ConcurrentDictionary<string, Timer> _timers = [];
    /// <summary>
    /// Holds each job's period so timers can be re-armed on wake; AddJob and RemoveJob change it
    /// only under LockObject.
    /// </summary>
    private readonly Dictionary<string, TimeSpan> _jobPeriods = [];

    private static readonly object LockObject = new();

    public JobScheduler(ILogger<JobScheduler> logger, IServiceProvider sp, ISleepWatcher sleepWatcher)
    {
        _logger = logger;
        _sp = sp;

        sleepWatcher.StateChanged += PowerStateChanged;
    }

    /// <summary>
    /// On return to AWAKE every timer is re-aligned to the next whole period boundary, since sleep
    /// would otherwise leave them off schedule.
    /// </summary>
    private void PowerStateChanged(object? sender, DeviceState e)
    {
        _logger.LogInformation("Power state changed to: {State}", e);

        if (e != DeviceState.AWAKE) return;

        // Reset all timers
        foreach (var key in _timers.Keys)
        {
            if (_timers.TryGetValue(key, out var timer))
                timer.Change(DateTimeOffset.Now.RightPeriod(_jobPeriods[key]).TimeSpan, _jobPeriods[key]);
        }
    }

    public void ScheduleJob<T>(TimeSpan period, bool takeWholeTime = true) where T: IJob
    {
        var id = typeof(T).Name;

        TimeSpan initTime;
        DateTimeOffset time;
        // With takeWholeTime false and a 15-minute period, the first run comes 15 minutes from now
        // and then every 15 minutes; with true, the first delay comes from RightPeriod.
        if (takeWholeTime)
            (initTime, time) = DateTimeOffset.Now.RightPeriod(period);
        else
        {
            initTime = period;
            time = DateTimeOffset.Now.Add(period);
        }
        // The factory resolves T at each tick from the scope the job runs in.
        var status = AddJob(id, sp => sp.GetRequiredService<T>(), initTime, period);

        _logger.LogDebug("{Job} scheduled to run at {Time} (~{HumanReadable}): {Status}",
            id, time.ToString("dd-MM-yyyy HH:mm:ss"), time.Humanize(), status);
    }

    public Task RemoveJob<T>() where T : IJob
    {
        lock (LockObject)
        {
            var id = typeof(T).Name;
            var result = false;
            _jobPeriods.Remove(id);

            if (_timers.TryGetValue(id, out var timer))
            {
                // Removing by key and value succeeds only if the stored timer is still this same
                // instance.
                result = _timers.TryRemove(new(id, timer));
                timer.Dispose();
                if (!result)
                    _logger.LogError("Unable to extract job from schedule");
            }

            _logger.LogDebug("Removed job {JobName}: {Status}", id, result);
        }
        return Task.CompletedTask;
    }

    private bool AddJob(string id, Func<IServiceProvider, IJob> job, TimeSpan offset, TimeSpan period)
    {
        lock (LockObject)
        {
            // Drop existing
            if (_timers.TryGetValue(id, out var t)) { t.Dispose(); _timers.TryRemove(id, out var _); }

            // A timer built with only a callback does not fire until Change sets its due time and
            // period below.
            var timer = new Timer(_ =>
            {
                var written = _queue.Writer.TryWrite(job);
                _logger.LogDebug("Pushing {Name} to queue => {Status}", id, written);
            });

            _ = timer.Change(offset, period);

            // If the add fails, the new timer is disposed and no period is recorded, so the wake
            // handler never sees that id.
            var status = _timers.TryAdd(id, timer);
            if (!status)
            {
                _logger.LogError("Failed to add {Name} since it is already in queue", id);
                timer.Dispose();
            }
            else _jobPeriods[id] = period;

            return status;
        }
    }

    public async Task Execute(CancellationToken token)
    {
        _logger.LogInformation("Starting Job Executioner");
        while (!token.IsCancellationRequested)
        {
            // Blocking read since queue will block till there's something to read
            var jobTask = await _queue.Reader.ReadAsync(token);
            // The task is not awaited, so jobs can overlap one another and Execute does not
            // observe their outcome.
            _ = Task.Run(async () =>
            {
                // The scope, and every service the job resolved from it, is disposed once PostRun
                // completes or an exception leaves the lambda.
                using var scope = _sp.CreateScope();

                var job = jobTask(scope.ServiceProvider);
                _logger.LogInformation("Executing job => {JobName}", job.GetType().Name);
                // The hooks run strictly in the order PreRun, Run, PostRun, and an exception in
                // one skips the ones after it.
                await job.PreRun();
                await job.Run();
                await job.PostRun();
            }, token);
        }
    }
}
