/*
 * Takes a full snapshot of installed apps from the external API and reconciles it with the stored
 * rows by executable path, compared without regard to case. Apps not yet stored are inserted
 * together with a storage-usage row. Stored apps get a new row only when their version changed,
 * and a storage row only when their data storage figure changed. Stored apps missing from the
 * snapshot are deleted by Id.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;
using System.Collections.Immutable;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class InstalledAppCollector(
    IExternalApi<InstalledAppInfo> api,
    IGenericRepository<InstalledAppEntity> installedAppsRepository,
    IGenericRepository<AppStorageUseEntity> appStorageRepository)
    : ICollector<InstalledAppEntity>
{
    public async Task Collect(CancellationToken token)
    {
        // The snapshot is held in memory rather than inserted item by item, because removal can
        // only be decided once every current app is known.
        var current = new List<InstalledAppEntity>();
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            var version = info.AppProfile.Version;

            // Versions are capped at 64 characters: a 70-character string keeps its first 64, and
            // shorter ones pass unchanged.
            if (version.Length > 64)
            {
                version = version.Substring(startIndex: 0, length: 64);
            }
            
            current.Add(new InstalledAppEntity
            {
                AppId = info.AppProfile.AppId,
                ExecutablePath = info.AppProfile.ExecutablePath,
                AppName = info.AppProfile.AppName,
                Title = info.AppProfile.Title,
                Version = version,
                IsBrowserApp = info.Category.IsBrowserApp,
                IsStoreApp = info.Category.IsStoreApp,
                IsSystemApp = info.Category.IsSystemApp,
                AppStorageUse = info.StorageProfile.AppStorageUse,
                DataStorageUse = info.StorageProfile.DataStorageUse,
                CacheStorageUse = info.StorageProfile.CacheStorageUse,
                ExternalStorageUse = info.StorageProfile.ExternalStorageUse
            });
        }
        var db = (await installedAppsRepository.GetAll(token)).ToImmutableList();
        
        // OrdinalIgnoreCase makes C:\App\a.exe and c:\app\A.EXE count as the same app in all three
        // partitions below.
        var existingAppsHashSet = db.Select(it => it.ExecutablePath)
            .ToImmutableHashSet(StringComparer.OrdinalIgnoreCase);
        
        var currentAppsHashSet = current.Select(x => x.ExecutablePath)
            .ToImmutableHashSet(StringComparer.OrdinalIgnoreCase);
        
        var newApps = current.Where(x => !existingAppsHashSet.Contains(x.ExecutablePath))
            .ToImmutableList();
        var existingApps = current.Where(x => existingAppsHashSet.Contains(x.ExecutablePath))
            .ToImmutableList();
        // These are stored rows whose path is absent from this snapshot, so an empty API result
        // marks every stored app as removed.
        var removedApps = db.Where(x => !currentAppsHashSet.Contains(x.ExecutablePath))
            .ToImmutableList();
        
        await ProcessNewApps(newApps);
        // db goes in as the lookup of stored rows, and existingApps as the fresh entries to
        // compare against it.
        await ProcessExistingApps(db, existingApps);
        await ProcessRemovedApps(removedApps);

    }

    private async Task ProcessNewApps(ImmutableList<InstalledAppEntity> newApps)
    {
        if (newApps.Count == 0)
        {
            return;
        }
        
        
        var appStorage = new List<AppStorageUseEntity>();
        foreach (var app in newApps)
        {
            appStorage.Add(GetInstalledStorageRaw(app));
        }
        
        await UpdateDb(newApps, appStorage);
    }
    
    private async Task ProcessExistingApps(ImmutableList<InstalledAppEntity> existingApps,
        ImmutableList<InstalledAppEntity> commonApps)
    {
        if (existingApps.Count == 0)
        {
            return;
        }
        
        var appStorage = new List<AppStorageUseEntity>();
        var installedApp = new List<InstalledAppEntity>();
        
        // The dictionary is keyed by path ignoring case, and ToDictionary throws if two stored
        // rows share a path in that sense.
        var dict = existingApps.ToDictionary(x => x.ExecutablePath, x => x, StringComparer.OrdinalIgnoreCase);
        
        foreach (var app in commonApps)
        {
            // Every commonApps entry was chosen because its path is in the stored set, so this
            // lookup always finds a row.
            var old = dict[app.ExecutablePath];
            
            if (old.Version != app.Version)
            {
                installedApp.Add(app);
            }

            // Only DataStorageUse is compared, so a change to app, cache or external storage alone
            // writes no storage row.
            if (old.DataStorageUse != app.DataStorageUse)
            {
                appStorage.Add(GetInstalledStorageRaw(app));
            }
        }
        
        await UpdateDb(installedApp, appStorage);
    }

    private async Task ProcessRemovedApps(ImmutableList<InstalledAppEntity> removedApps)
    {
        foreach (var app in removedApps)
        {
            await installedAppsRepository.DeleteById(app.Id);
        }
    }
    
    private async Task UpdateDb(IEnumerable<InstalledAppEntity> installedApp, IEnumerable<AppStorageUseEntity> appStorage)
    {
        foreach (var app in installedApp)
        {
            await installedAppsRepository.Insert(app);
        }
        // DistinctBy keeps the first storage row for each AppId, so two paths sharing an AppId
        // yield one row.
        foreach (var app in appStorage.DistinctBy(it => it.AppId))
        {
            await appStorageRepository.Insert(app);
        }
    }
    
    private static AppStorageUseEntity GetInstalledStorageRaw(InstalledAppEntity app)
    {
        return new AppStorageUseEntity
        {
            AppId = app.AppId,
            AppName = app.AppName,
            Title = app.Title,
            IsStoreApp = app.IsStoreApp,
            AppStorageUse = app.AppStorageUse,
            DataStorageUse = app.DataStorageUse,
            CacheStorageUse = app.CacheStorageUse,
            ExternalStorageUse = app.ExternalStorageUse
        };
    }
}
