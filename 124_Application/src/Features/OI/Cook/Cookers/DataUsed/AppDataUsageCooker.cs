/*
 * Turns per-app data-usage and battery-drain aggregates for a cook period into listed and unlisted
 * app rows on the CookResult. Cook loads both aggregates, the installed apps and the app
 * exceptions, then runs the usage pass before the battery pass. Both passes fill three shared
 * dictionaries of system, user and unknown buckets. Those buckets and the VPN usage are combined
 * and de-duplicated, then split by whether an exception row matches the package name. The rows are
 * merged per time slot, and per-network totals are appended to the listed rows. OnCookSuccess
 * later prunes stored installed-app rows.
 */
using System.Collections.Frozen;
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook.Cookers.DeviceData;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.DataUsed;

/// <summary>
/// Keeps no state between calls: every bucket dictionary is created inside Cook, so each run starts
/// empty.
/// </summary>
public sealed class AppDataUsageCooker(
    AppDataUsageSubCooker appdataUsageSubCooker,
    BatteryAppDrainSubCooker batteryAppDrainSubCooker,
    IGenericRepository<AppExceptionEntity> appExceptionRepository,
    IGenericRepository<InstalledAppEntity> installedAppRepository,
    VpnUsageSubCooker vpnUsageSubCooker,
    ICellularDurationSubCooker cellularDurationSubCooker,
    WifiDurationSubCooker wifiDurationSubCooker,
    ILogger<AppDataUsageCooker> logger)
        : ICooker
{
    public async Task Cook(CookContext context, CookResult result, CancellationToken token = default)
    {
        var appDataUsages = await appdataUsageSubCooker.GetAggregate(context);
        var batteryAppDrains = await batteryAppDrainSubCooker.GetAggregate(context);
        var appExceptions = await appExceptionRepository.GetAll(token);
        var installedApps = await installedAppRepository.GetAll(token);

        // Keys are executable paths compared ignoring case. Both passes look up an aggregate's
        // PackageName here, so an aggregate counts as installed only when its package name equals
        // a path, ignoring case.
        var installedAppMap = installedApps.ToFrozenDictionary(
            x => x.ExecutablePath, StringComparer.OrdinalIgnoreCase);

        // Maps an exception's package id to its Usage flag. An installed system app is folded into
        // the shared "system" bucket only when it has an entry here and Usage is false; otherwise
        // it gets its own user bucket.
        var appExceptionMap = appExceptions.ToFrozenDictionary(
            x => x.PackageId, x => x.Usage, StringComparer.OrdinalIgnoreCase);

        // systemApps and unknownApps are keyed by the converted connection type (the battery pass
        // may also add key -1). userApps is keyed by the installed app's AppId, so one user bucket
        // holds all connection types for that app.
        var systemApps = new Dictionary<int, UnlistedAppData>();
        var userApps = new Dictionary<string, UnlistedAppData>();
        var unknownApps = new Dictionary<int, UnlistedAppData>();

        // The usage pass must run first, because the battery pass adds drain only to "system" and
        // "unknown" entries that already exist. It creates a "system" entry only when none exists,
        // and it never creates an "unknown" entry.
        CookAppDataUsages(appDataUsages, installedAppMap, appExceptionMap, systemApps, userApps, unknownApps, context);
        CookBatteryAppDrains(batteryAppDrains, installedAppMap, appExceptionMap, systemApps, userApps, unknownApps, context);

        var vpnUsages = await vpnUsageSubCooker.GetAggregate(context);

        // The order of these AddRange calls decides which entry DistinctBy keeps. A user bucket
        // wins over a VPN entry with the same package name and connection type.
        var unlistedAppDatas = new List<UnlistedAppData>();
        unlistedAppDatas.AddRange(userApps.Values);
        unlistedAppDatas.AddRange(systemApps.Values);
        unlistedAppDatas.AddRange(unknownApps.Values);
        unlistedAppDatas.AddRange(vpnUsages);

        await cellularDurationSubCooker.GetAggregate(context.Period);
        await wifiDurationSubCooker.GetAggregate(context.Period);

        // DistinctBy keeps only the first item for each package name and connection type. The
        // grouped "system" and "unknown" entries share one name across connection types, so each
        // connection type keeps its own entry in the results.
        var distinctApps =
            unlistedAppDatas
                .DistinctBy(x => (x.PackageName, x.ConnectionTypeId));

        foreach (var app in distinctApps)
        {
            // Runs one repository query per distinct app. User buckets carry the AppId as
            // PackageName, while grouped buckets carry "system" or "unknown", so those rows are
            // listed only if an exception has that literal PackageId. The AppId of the first match
            // is used.
            var matches = await appExceptionRepository.Find(
                x => x.PackageId == app.PackageName,
                token);

            if (matches.Count == 0)
            {
                result.UnListedApps.Add(app);
            }
            else
            {
                result.ListedApps.Add(
                    new ListedAppData
                    {
                        AppId = matches[0].AppId,
                        ConnectionTypeId = app.ConnectionTypeId,
                        StartTime = app.StartTime,
                        ForegroundSeconds = app.ForegroundSeconds,
                        Upload = app.Upload,
                        Download = app.Download,
                        VisitCount = app.VisitCount,
                        AppDrain = app.AppDrain,
                        Roaming = app.Roaming
                    });
            }
        }

        // Only ForegroundSeconds is summed. Upload, Download, VisitCount, AppDrain and Roaming
        // come from the first row of each group. For example, rows with 30 s and 45 s for the same
        // app, type and start time become one row with 75 s and the first row's traffic.
        var mergedListed = result.ListedApps
            .GroupBy(x => (x.AppId, x.ConnectionTypeId, x.StartTime))
            .Select(x => x.Aggregate((a, b) => a with
            {
                ForegroundSeconds = a.ForegroundSeconds + b.ForegroundSeconds
            }))
            .ToList();

        result.ListedApps.Clear();
        result.ListedApps.AddRange(mergedListed);
        // The network totals are computed from the merged rows before they are appended, so no
        // total includes another total.
        result.ListedApps.AddRange(GroupAppDataByNetwork(result.ListedApps, context));

        // Unlisted rows are merged with the same rule as listed rows, but they are keyed by
        // package name instead of AppId.
        var mergedUnlisted = result.UnListedApps
            .GroupBy(x => (x.PackageName, x.ConnectionTypeId, x.StartTime))
            .Select(x => x.Aggregate((a, b) => a with
            {
                ForegroundSeconds = a.ForegroundSeconds + b.ForegroundSeconds
            }))
            .ToList() ?? [];

        result.UnListedApps.Clear();
        result.UnListedApps.AddRange(mergedUnlisted);

        // distinctApps is a deferred query, so the log call evaluates DistinctBy over the combined
        // list again.
        logger.LogDebug("App data cooker yielded: {@Data}", distinctApps);
    }

    /// <summary>
    /// Builds one summary row per network kind, with AppId set to the kind's numeric value. Each
    /// row adds up upload, download and foreground seconds for that kind.
    /// </summary>
    private static List<ListedAppData> GroupAppDataByNetwork(List<ListedAppData> appDatas, CookContext context)
    {
        var listedAppMap = new Dictionary<KnownListedAppKinds, ListedAppData>();

        foreach (var data in appDatas)
        {
            // Connection type 3 and any value other than 1 to 4 share the ethernet row.
            var identifier = data.ConnectionTypeId switch
            {
                1 => 
                    KnownListedAppKinds.APPLICATION_ID_CELLULAR,
                2 =>  
                    KnownListedAppKinds.APPLICATION_ID_WIFI,
                3 =>  
                    KnownListedAppKinds.APPLICATION_ID_ETHERNET,
                4 =>  
                    KnownListedAppKinds.APPLICATION_ID_ROAMING,
                _ => KnownListedAppKinds.APPLICATION_ID_ETHERNET,
            };

            // An existing row for this kind takes the record's traffic and foreground time.
            // VisitCount and AppDrain stay 0 for every total.
            if (listedAppMap.TryGetValue(identifier, out var value))
            {
                value.Upload += data.Upload;
                value.Download += data.Download;
                value.ForegroundSeconds += data.ForegroundSeconds;
            }
            else
            {
                // The first record of a kind sets ConnectionTypeId. If a type-7 record arrives
                // before a type-3 record, the ethernet total carries 7.
                listedAppMap[identifier] = 
                    new ListedAppData
                    {
                        StartTime = context.Period.StartTime,
                        AppId = (int)identifier,
                        ConnectionTypeId = data.ConnectionTypeId,
                        ForegroundSeconds = data.ForegroundSeconds,
                        Upload = data.Upload,
                        Download = data.Download,
                        VisitCount = 0,
                        AppDrain = 0,
                        Roaming = false
                    };
            }
        }

        return [.. listedAppMap.Values];
    }

    /// <summary>
    /// Adds foreground time, drain and visit counts from the battery aggregate to the buckets the
    /// usage pass built. Upload and Download are never touched here. The battery record's
    /// ConnectionTypeId is used as given, without ConvertConnType.
    /// </summary>
    private static void CookBatteryAppDrains(
        IList<UnlistedAppData> batteryAppDrains,
        FrozenDictionary<string, InstalledAppEntity> installedAppMap,
        FrozenDictionary<string, bool> appExceptionMap,
        Dictionary<int, UnlistedAppData> systemApps,
        Dictionary<string, UnlistedAppData> userApps,
        Dictionary<int, UnlistedAppData> unknownApps,
        CookContext context)
    {
        foreach (var app in batteryAppDrains)
        {
            // Records with a blank package name or the name "inactive" are skipped entirely.
            if (!string.IsNullOrWhiteSpace(app.PackageName) && app.PackageName != "inactive")
            {
                if (installedAppMap.TryGetValue(app.PackageName, out var appEntity))
                {
                    var system = appEntity.IsSystemApp;
                    // isException is true only when the installed app's AppId has an exception
                    // entry whose Usage is false. A missing entry leaves the app in the user
                    // branch.
                    var isException = appExceptionMap.TryGetValue(appEntity.AppId, out var usage) && !usage;

                    if (system && isException)
                    {
                        var systemAppsFound = false;

                        // The usage pass keeps one "system" entry per connection type. The drain
                        // is added to the first such entry in enumeration order, whatever the
                        // battery record's connection type is.
                        foreach (var (k, v) in systemApps)
                        {
                            if (v.PackageName != "system")
                                continue;

                            systemAppsFound = true;

                            var systemApp = systemApps[k];
                            systemApp.ForegroundSeconds += app.ForegroundSeconds;
                            systemApp.AppDrain += app.AppDrain;
                            systemApp.VisitCount += app.VisitCount;
                            break;
                        }

                        if (!systemAppsFound)
                        {
                            // Key -1 cannot clash with converted connection types, which are 1 to
                            // 4. Once this entry exists, the search above finds it for any later
                            // system drain.
                            systemApps[-1] = new UnlistedAppData
                            {
                                PackageName = "system",
                                ConnectionTypeId = app.ConnectionTypeId,
                                ForegroundSeconds = app.ForegroundSeconds,
                                Upload = 0,
                                Download = 0,
                                VisitCount = app.VisitCount,
                                AppDrain = app.AppDrain,
                                StartTime = context.Period.StartTime,
                                Roaming = false
                            };
                        }
                    }
                    else
                    {
                        // A user bucket created here has zero traffic and keeps the battery
                        // record's connection type. A bucket created by the usage pass keeps the
                        // converted type from its first usage record.
                        if (userApps.TryGetValue(appEntity.AppId, out var userApp))
                        {
                            userApp.ForegroundSeconds += app.ForegroundSeconds;
                            userApp.AppDrain += app.AppDrain;
                            userApp.VisitCount += app.VisitCount;
                        }
                        else
                        {
                            userApps[appEntity.AppId] = new UnlistedAppData
                            {
                                PackageName = appEntity.AppId,
                                ConnectionTypeId = app.ConnectionTypeId,
                                ForegroundSeconds = app.ForegroundSeconds,
                                Upload = 0,
                                Download = 0,
                                VisitCount = app.VisitCount,
                                AppDrain = app.AppDrain,
                                StartTime = context.Period.StartTime,
                                Roaming = false
                            };
                        }
                    }
                }
                else
                {
                    // Drain from an app that is not installed is added only to the first existing
                    // "unknown" entry. With no data usage for unknown apps in the period, this drain
                    // is dropped.
                    foreach (var (k, v) in unknownApps)
                    {
                        if (v.PackageName != "unknown")
                            continue;

                        var unknownApp = unknownApps[k];
                        unknownApp.AppDrain += app.AppDrain;
                        unknownApp.ForegroundSeconds += app.ForegroundSeconds;
                        unknownApp.VisitCount += app.VisitCount;
                        break;
                    }
                }
            }
        }
    }

    /// <summary>
    /// Sums upload and download into buckets. Installed exception system apps go into one "system"
    /// bucket per converted connection type. Other installed apps go into one bucket per AppId.
    /// Apps not installed go into one "unknown" bucket per converted connection type. Foreground
    /// time, visits and drain start at 0 for the battery pass to fill.
    /// </summary>
    private static void CookAppDataUsages(
        IList<UnlistedAppData> appDataUsages,
        FrozenDictionary<string, InstalledAppEntity> installedAppMap,
        FrozenDictionary<string, bool> appExceptionMap,
        Dictionary<int, UnlistedAppData> systemApps,
        Dictionary<string, UnlistedAppData> userApps,
        Dictionary<int, UnlistedAppData> unknownApps,
        CookContext context)
    {
        foreach (var app in appDataUsages)
        {
            // The converted type keys the system and unknown buckets, so raw types 1 and 2 and the
            // roaming flag each get their own bucket.
            var typeId = ConvertConnType(app.ConnectionTypeId, app.Roaming);

            if (installedAppMap.TryGetValue(app.PackageName, out var appEntity))
            {
                // Here the exception lookup uses the installed app's AppId, as the battery pass
                // does.
                if (appEntity.IsSystemApp && appExceptionMap.TryGetValue(appEntity.AppId, out var usage) && !usage)
                {
                    if (systemApps.TryGetValue(typeId, out var systemApp))
                    {
                        systemApp.Upload += app.Upload;
                        systemApp.Download += app.Download;
                    }
                    else
                    {
                        systemApps.Add(typeId, new UnlistedAppData
                        {
                            PackageName = "system",
                            ConnectionTypeId = typeId,
                            ForegroundSeconds = 0,
                            Upload = app.Upload,
                            Download = app.Download,
                            VisitCount = 0,
                            AppDrain = 0,
                            StartTime = context.Period.StartTime,
                            Roaming = app.Roaming
                        });
                    }
                }
                else
                {
                    // Later records for the same AppId only add traffic. ConnectionTypeId and
                    // Roaming stay as set by the first record.
                    if (userApps.TryGetValue(appEntity.AppId, out var userApp))
                    {
                        userApp.Upload += app.Upload;
                        userApp.Download += app.Download;
                        userApps[appEntity.AppId] = userApp;
                    }
                    else
                    {
                        userApps[appEntity.AppId] = new UnlistedAppData
                        {
                            PackageName = appEntity.AppId,
                            ConnectionTypeId = typeId,
                            ForegroundSeconds = 0,
                            Upload = app.Upload,
                            Download = app.Download,
                            VisitCount = 0,
                            AppDrain = 0,
                            StartTime = context.Period.StartTime,
                            Roaming = app.Roaming
                        };
                    }
                }
            }
            else
            {
                // Each converted connection type gets one "unknown" bucket. The battery pass later
                // folds drain from apps that are not installed into the first of these buckets.
                if (unknownApps.TryGetValue(typeId, out var unknown))
                {
                    unknown.Upload += app.Upload;
                    unknown.Download += app.Download;
                }
                else
                {
                    unknownApps.Add(typeId, new UnlistedAppData
                    {
                        PackageName = "unknown",
                        ConnectionTypeId = typeId,
                        ForegroundSeconds = 0,
                        Upload = app.Upload,
                        Download = app.Download,
                        VisitCount = 0,
                        AppDrain = 0,
                        StartTime = context.Period.StartTime,
                        Roaming = app.Roaming
                    });
                }
            }
        }
    }

    /// <summary>
    /// Runs after a successful cook. It passes the retention period to DeleteBefore and logs the
    /// count of rows it reports.
    /// </summary>
    public async Task OnCookSuccess(CookContext context)
    {
        var installedAppRemoved = await installedAppRepository.DeleteBefore(context.RetentionPeriod);
        logger.LogInformation("Deleted {N} installed app raw(s) from database", installedAppRemoved);
    }

    /// <summary>
    /// Maps raw types onto the ids that GroupAppDataByNetwork reads. For example, 1 becomes 2
    /// (wifi) and 2 becomes 3 (ethernet). Any other value becomes 4 (roaming) when roaming is set,
    /// or 1 (cellular) when it is not, so 0 with roaming gives 4.
    /// </summary>
    private static int ConvertConnType(int type, bool roaming) =>
        type switch
        {
            1 => 2,
            2 => 3,
            _ => roaming ? 4 : 1
        };
}
