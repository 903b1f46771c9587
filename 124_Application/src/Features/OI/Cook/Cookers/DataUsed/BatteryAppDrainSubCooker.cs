/*
 * Splits the period into foreground intervals, one per recorded app switch, and credits each app
 * with foreground seconds, visits and battery drain over its interval. The foreground row in
 * effect before the period is moved to the period start and put first, so the app already open at
 * the start gets that time. Each interval runs from one switch to the next, and the last one runs
 * to the period end. Results are merged per package name, ignoring case. Drain counts only drops
 * between consecutive battery readings, so a rise while charging adds nothing.
 */
using Application.Abstractions;
using Domain.Entities;
using MediatR;

namespace Application.Features.OI.Cook.Cookers.DataUsed;

/// <summary>
/// Battery app drain subcooker.
/// </summary>
public sealed class BatteryAppDrainSubCooker
{
    private readonly IGenericRepository<ForegroundEntity> _foregroundRepository;
    private readonly IGenericRepository<BatteryEntity> _batteryRepository;

    /// <summary>
    /// Initializes a new instance of the <see cref="BatteryAppDrainSubCooker"/> class.
    /// </summary>
    /// <param name="foregroundRepository">The <see cref="ForegroundEntity"/> model.</param>
    /// <param name="batteryRepository">The <see cref="BatteryEntity"/> repository.</param>
    public BatteryAppDrainSubCooker(IGenericRepository<ForegroundEntity> foregroundRepository,
        IGenericRepository<BatteryEntity> batteryRepository)
    {
        _foregroundRepository = foregroundRepository;
        _batteryRepository = batteryRepository;
    }

    /// <summary>
    /// Implementation for cooker API call function.
    /// </summary>
    /// <param name="context">The <see cref="CookContext"/> model.</param>
    /// <returns><see cref="List{UnlistedAppData}"/> model.</returns>
    public async Task<IList<UnlistedAppData>> GetAggregate(CookContext context)
    {
        List<BatteryEntity> batteries = await _batteryRepository.GetByPeriod(context.Period);
        List<ForegroundEntity> apps = await _foregroundRepository.GetByPeriod(context.Period);
        // The earlier row's time is overwritten with the period start, so its interval and battery
        // window begin there and not before the period.
        var first = await _foregroundRepository.GetBefore(context.Period.StartTime);
        if (first is not null)
        {
            first.CreatedAt = context.Period.StartTime;
            apps.Insert(0, first);
        }
        List<UnlistedAppData> usages = [];
        // Zero switches produce no entries. One switch means that app stays in front until the
        // period end.
        switch (apps.Count)
        {
            case 0:
                usages = [];
                break;
            case 1:
            {
                var lastForegroundApp = apps[0];
                // Uses the readings from the switch onward. Example: levels 80, 78, 79, 75 give 2
                // + 0 + 4 = 6.
                var scoped = batteries.Where(x => x.CreatedAt >= lastForegroundApp.CreatedAt).ToList();
                var scopedDrain = 0;
                if (scoped.Count > 0)
                {
                    var prev = scoped.First();
                    foreach (var current in scoped.Skip(1))
                    {
                        if (current.Level < prev.Level)
                        {
                            scopedDrain += prev.Level - current.Level;
                        }

                        prev = current;
                    }
                }
                // Seconds run from the switch to the period end, and the int cast truncates them
                // to whole seconds.
                usages.Add(new()
                {
                    PackageName = lastForegroundApp.AppId,
                    ConnectionTypeId = 0,
                    ForegroundSeconds = (int)(context.Period.EndTime - lastForegroundApp.CreatedAt).TotalSeconds,
                    Upload = 0,
                    Download = 0,
                    VisitCount = 1,
                    AppDrain = scopedDrain,
                    StartTime = context.Period.StartTime,
                    Roaming = false,
                });
                break;
            }
            default:
                // Each step closes lastApp's interval at app's time. Example: A at 10:00, B at
                // 10:05, A at 10:20 and end 10:30 give A 300 s and B 900 s, then the tail adds 600
                // s to A. A ends with 900 s and two visits, B with 900 s and one.
                var lastApp = apps[0];
                foreach (var app in apps.Skip(1))
                {
                    // The battery window ends at the next switch, so drain reported after it is
                    // counted for the next app.
                    var vScoped = batteries.Where(x => x.CreatedAt >= lastApp.CreatedAt && x.CreatedAt < app.CreatedAt).ToList();
                    var vScopedDrain = 0;
                    if (vScoped.Count > 0)
                    {
                        BatteryEntity? vPrev = vScoped[0];
                        foreach (var current in vScoped.Skip(1))
                        {
                            if (current.Level < vPrev.Level)
                            {
                                vScopedDrain += vPrev.Level - current.Level;
                            }

                            vPrev = current;
                        }
                    }

                    // An app seen again adds to its existing entry, matched ignoring case, instead
                    // of getting a second row.
                    UnlistedAppData? vCurrent = usages.FirstOrDefault(x => string.Equals(x.PackageName, lastApp.AppId, StringComparison.OrdinalIgnoreCase));
                    if (vCurrent is null)
                    {
                        usages.Add(new()
                        {
                            PackageName = lastApp.AppId,
                            ConnectionTypeId = 0,
                            ForegroundSeconds = (int)(app.CreatedAt - lastApp.CreatedAt).TotalSeconds,
                            Upload = 0,
                            Download = 0,
                            VisitCount = 1,
                            AppDrain = vScopedDrain,
                            StartTime = context.Period.StartTime,
                            Roaming = false,
                        });
                    }
                    else
                    {
                        vCurrent.ForegroundSeconds += (int)(app.CreatedAt - lastApp.CreatedAt).TotalSeconds;
                        vCurrent.AppDrain += vScopedDrain;
                        vCurrent.VisitCount += 1;
                    }
                    // lastApp must move to app before the tail check, because the tail entry below
                    // is looked up and credited through lastApp.
                    lastApp = app;
                    // On the list's final element no switch follows, so its interval runs to the
                    // period end and takes every reading at or after its time.
                    if (Equals(app, apps[^1]))
                    {
                        List<BatteryEntity> scoped = batteries.Where(x => x.CreatedAt >= app.CreatedAt).ToList();
                        var scopedDrain = 0;
                        if (scoped.Count > 0)
                        {
                            BatteryEntity? prev = scoped[0];
                            foreach (var next in scoped.Skip(1))
                            {
                                if (next.Level < prev.Level)
                                {
                                    scopedDrain += prev.Level - next.Level;
                                }

                                prev = next;
                            }
                        }

                        UnlistedAppData? current = usages.FirstOrDefault(x => string.Equals(x.PackageName, lastApp.AppId, StringComparison.OrdinalIgnoreCase));
                        if (current is null)
                        {
                            usages.Add(new()
                            {
                                PackageName = lastApp.AppId,
                                ConnectionTypeId = 0,
                                ForegroundSeconds = (int)(context.Period.EndTime - app.CreatedAt).TotalSeconds,
                                Upload = 0,
                                Download = 0,
                                VisitCount = 1,
                                AppDrain = scopedDrain,
                                StartTime = context.Period.StartTime,
                                Roaming = false,
                            });
                            // The new entry already holds the tail time, so the accumulation below
                            // is skipped.
                            continue;
                        }
                        current.ForegroundSeconds += (int)(context.Period.EndTime - app.CreatedAt).TotalSeconds;
                        current.AppDrain += scopedDrain;
                        current.VisitCount += 1;
                    }
                }
                break;
        }
        return usages;
    }
}
