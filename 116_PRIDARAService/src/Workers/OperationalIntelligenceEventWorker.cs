/*
 * Schedules three recurring jobs on the shared task scheduler: collection, cooking and watchlist
 * evaluation. The choice rests on three option sets, and the jobs are scheduled again whenever
 * those options change. The constructor starts the config watcher and registers the change
 * callbacks, and ExecuteAsync does the first scheduling pass. Each scheduling method removes its
 * job when its enabling condition is false, so an option change can switch a job off as well as
 * on. ScheduleCollectors also stores the next collection time and, when no last cook time exists,
 * seeds one; StopAsync removes all three jobs.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.OI.Collection.Services;
using Application.Features.OI.Cook.Services;
using Application.Features.OI.Watchlist;
using Application.Features.OI.Watchlist.Services;
using Domain.Enums;
using Domain.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PRIDARA.Service.Workers;

sealed class OperationalIntelligenceEventWorker : BackgroundService
{
    readonly ILogger<OperationalIntelligenceEventWorker> logger;
    readonly IOptionsMonitor<ProfOiConfig> profileOptions;
    readonly IOptionsMonitor<CookConfig> cookOptions;
    readonly IOptionsMonitor<WatchlistConfig> watchListOptions;
    readonly ITaskScheduler scheduler;
    readonly IKeyValueStore keyValueStore;

    public OperationalIntelligenceEventWorker(ILogger<OperationalIntelligenceEventWorker> logger, 
        IOptionsMonitor<ProfOiConfig> profileOptions, IOptionsMonitor<WatchlistConfig> watchListOptions,
        IOptionsMonitor<CookConfig> cookOptions, ITaskScheduler scheduler, IKeyValueStore keyValueStore,
        ConfigWatcher configWatcher)
    {
        this.logger = logger;
        this.profileOptions = profileOptions;
        this.watchListOptions = watchListOptions;
        this.cookOptions = cookOptions;
        this.scheduler = scheduler;
        this.keyValueStore = keyValueStore;

        configWatcher.Start();

        // OnChange takes a synchronous delegate, so these callbacks are fire-and-forget and
        // their exceptions are logged by RunLogged.
        profileOptions.OnChange(_ => RunLogged(ScheduleCollectors));

        // A watchlist change also reschedules collection, because CanOiRun depends on the
        // watchlist profile count.
        watchListOptions.OnChange(_ => RunLogged(async () =>
        {
            await ScheduleCollectors();
            await ScheduleWatchlistEvaluation();
        }));

        cookOptions.OnChange(_ => RunLogged(ScheduleCookers));
    }

    /// <summary>
    /// Exceptions escaping an async void method are rethrown on the thread pool and would end the
    /// process, so every one is caught here.
    /// </summary>
    async void RunLogged(Func<Task> work)
    {
        try
        {
            await work();
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Rescheduling Operational Intelligence jobs after an option change failed");
        }
    }

    /// <summary>
    /// Example: no watchlist profiles and a default CookerFlag give false, so nothing is scheduled
    /// at startup.
    /// </summary>
    bool CanOiRun => CanWatchlistRun || CanGenericProfileRun;
    bool CanWatchlistRun => watchListOptions.CurrentValue.Profiles.Length > 0;

    /// <summary>
    /// Any CookerFlags value other than the default enables cooking.
    /// </summary>
    bool CanGenericProfileRun => (profileOptions.CurrentValue.Composite.CookerFlag != default(CookerFlags));

    protected override async Task ExecuteAsync(CancellationToken token)
    {
        logger.LogInformation("Starting Operational Intelligence worker: {TokenStatus}",
            !token.IsCancellationRequested);

        if (token.IsCancellationRequested) return;

        #region [ OI Async Worker ]

        logger.LogInformation("Operational Intelligence enabled: {Enabled}", CanOiRun);

        if (CanOiRun)
        {
            await ScheduleCollectors();

            if (CanWatchlistRun)
            {
                await ScheduleWatchlistEvaluation();
            }

            if (CanGenericProfileRun)
            {
                await ScheduleCookers();
            }
        }

        #endregion
    }
    
    /// <summary>
    /// Only removes the jobs; ExecuteAsync has already returned after its single scheduling pass.
    /// </summary>
    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        await scheduler.RemoveJob<CollectionJob>();
        await scheduler.RemoveJob<CookJob>();
        await scheduler.RemoveJob<WatchlistEvaluationJob>();
    }

    async Task ScheduleWatchlistEvaluation()
    {
        if (!CanWatchlistRun)
        {
            await scheduler.RemoveJob<WatchlistEvaluationJob>();

            return;
        }

        var opts = watchListOptions.CurrentValue;

        if (opts.Profiles.Length == 0)
        {
            logger.LogInformation("No watchlist profile present, existing job if active, will be cancelled");

            return;
        }

        logger.LogInformation("{N} watchlist profile(s) present", opts.Profiles.Length);
            
        // One shared interval comes from the shortest WatchlistPeriod; profiles with 5 and 15
        // minutes give a 5-minute job. The profile list is non-empty here, so Min does not throw.
        var period = TimeSpan.FromMinutes(watchListOptions.CurrentValue.Profiles.Select(x => x.WatchlistPeriod).Min()!);

        scheduler.ScheduleJob<WatchlistEvaluationJob>(period, true);
    }

    async Task ScheduleCollectors()
    {
        if (!CanOiRun)
        {
            await scheduler.RemoveJob<CollectionJob>();

            return;
        }

        var period = TimeSpan.FromMinutes(profileOptions.CurrentValue.Composite.CollectionConfigs.CollectorPeriod);

        // Only the second element of the pair is used; it is saved as next_collection_time once
        // the job is scheduled.
        var (_, right) = DateTimeOffset.Now.RightPeriod(period);

        scheduler.ScheduleJob<CollectionJob>(period, true);

        await keyValueStore.Set("next_collection_time", right);

        var lastCook = await keyValueStore.Get<DateTimeOffset>("last_cook_time");

        // The seed is written only when no last cook time is stored, so later option changes keep
        // the existing value. The seed is the left boundary for the cooker period minus three
        // days, and is_first_cook flags it.
        if (lastCook is null)
        {
            var (_, left) = DateTimeOffset.Now.LeftPeriod(TimeSpan.FromMinutes(cookOptions.CurrentValue.CookerPeriod));

            lastCook = left.Subtract(TimeSpan.FromDays(3));

            await keyValueStore.Set("last_cook_time", lastCook.Value, CancellationToken.None);
            await keyValueStore.Set("is_first_cook", true);
        }
    }

    async Task ScheduleCookers()
    {
        if (!CanGenericProfileRun)
        {
            await scheduler.RemoveJob<CookJob>();

            return;
        }

        var period = TimeSpan.FromMinutes(cookOptions.CurrentValue.CookerPeriod);

        // The second element of the pair is saved as next_cook_time after the cook job is
        // scheduled.
        var (_, right) = DateTimeOffset.Now.RightPeriod(period);

        scheduler.ScheduleJob<CookJob>(period, true);

        await keyValueStore.Set("next_cook_time", right);
    }
}
