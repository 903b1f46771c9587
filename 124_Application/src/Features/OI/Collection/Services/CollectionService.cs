/*
 * Decides which periodic collectors to run and runs them one after another. GetPeriodicCollectors
 * starts from a fixed base set and adds collectors named by watchlist topic ids, and shared-topic
 * settings can redirect a topic to SharedTopicCollector. Collect resolves each name to the
 * matching ICollector service in a fresh DI scope, awaits it and logs how long it took.
 */
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Collection.PeriodicCollectors;
using Application.Features.OI.Collection.RealtimeCollectors;
using Application.Features.OI.Collection.WatchlistEvent;
using Application.Core.Options.ServerConfigs;
using Domain.Entities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Immutable;
using System.Diagnostics;

namespace Application.Features.OI.Collection.Services;

public sealed class CollectionService(
    ILogger<CollectionService> logger,
    IServiceProvider sp,
    IOptionsMonitor<SharedTopicConfig> sharedTopicConfig
)
{
    public async Task Collect()
    {
        var collectors = GetPeriodicCollectors();
        logger.LogInformation("Executing periodic collectors: {@Collectors}",
            collectors);
        var sw = new Stopwatch();
        foreach (var collector in collectors)
        {
            // A new scope gives each collector its own scoped services, and that scope is disposed
            // at the end of the iteration.
            using var scope = sp.CreateScope();
            // Every name that GetPeriodicCollectors can return has an arm here, so the throwing
            // default is reached only if a name is added there without a matching arm here.
            ICollector c = collector switch
            {
                nameof(AppDataUsageCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<AppDataUsageEntity>>(),
                nameof(BatteryCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<BatteryEntity>>(),
                nameof(CellularSignalCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<CellularSignalEntity>>(),
                nameof(InstalledAppCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<InstalledAppEntity>>(),
                nameof(LocationCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<LocationEntity>>(),
                nameof(RamUsageCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<RamUsageEntity>>(),
                nameof(SmartBatteryCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<SmartBatteryEntity>>(),
                nameof(StorageUsageCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<StorageUsageEntity>>(),
                nameof(VpnStatusCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<VpnStatusEntity>>(),
                nameof(WifiSignalCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<WifiEntity>>(),
                nameof(CpuUsageCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<CpuUsageEntity>>(),
                nameof(RebootCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<RebootEntity>>(),
                nameof(SharedTopicCollector) => scope.ServiceProvider
                    .GetRequiredService<ICollector<SharedTopicEntity>>(),
                _ => throw new UnreachableException(collector + " not supported!")
            };
            sw.Restart();
            // Nothing can cancel the collector from here, and no try/catch surrounds the call, so
            // an exception from one collector ends the loop and skips the rest.
            await c.Collect(CancellationToken.None);
            sw.Stop();
            logger.LogInformation("Executing collector: {Name}, took: {Elapsed} ms",
                collector, sw.ElapsedMilliseconds);
        }
        logger.LogInformation("Executing collectors finished");
    }

    public IReadOnlyList<string> GetPeriodicCollectors()
    {
        // These nine collectors always run. The HashSet lets topic mapping add names that are
        // already present without duplicates; for example, topics 40 and 42 both yield
        // BatteryCollector once.
        var result = new HashSet<string>
        {
            nameof(AppDataUsageCollector),
            nameof(BatteryCollector),
            nameof(CellularSignalCollector),
            nameof(LocationCollector),
            nameof(SmartBatteryCollector),
            nameof(StorageUsageCollector),
            nameof(VpnStatusCollector),
            nameof(WifiSignalCollector),
            nameof(InstalledAppCollector),
        };
        var topicIds = sp.GetRequiredService<IOptionsMonitor<WatchlistConfig>>()
            .CurrentValue
            .Profiles
            .SelectMany(x => x.Topics);

        foreach (var id in topicIds)
        {
            // Maps a watchlist topic id to its collector. "Event" marks topics this method skips
            // without error, and null marks unsupported ids.
            var periodicCollectorName = id.TopicId switch
            {
                1 => nameof(CpuUsageCollector),
                2 => nameof(RamUsageCollector),
                8 => nameof(StorageUsageCollector),
                40 or 42 or 46 =>
                    nameof(BatteryCollector),
                60 or 61 or 80 => "Event",
                63 => nameof(RebootCollector),
                90 => nameof(CellularSignalCollector),
                110 => nameof(WifiSignalCollector),
                _ => null
            };
            
            // The shared-topic dictionary is rebuilt for every topic id. ToImmutableDictionary
            // throws if the same TopicId appears twice across shared profiles, and a null Type
            // becomes an empty string that never matches.
            if (sharedTopicConfig.CurrentValue.Profiles
                .SelectMany(x => x.Topics)
                .ToImmutableDictionary(t => t.TopicId, t => t.Type ?? "")
                .TryGetValue(id.TopicId, out var v))
            {
                // A shared type of XTS or JSON overrides the switch, even for unknown or Event
                // ids; for example, topic 63 with type JSON runs SharedTopicCollector instead of
                // RebootCollector.
                if (v == "XTS" || v == "JSON")
                {
                    periodicCollectorName = nameof(SharedTopicCollector);
                }
            }

            if (periodicCollectorName is null)
            {
                logger.LogError("Watchlist for topic #{TopicId} not supported!",
                    id.TopicId);
                continue;
            }

            if (periodicCollectorName == "Event") continue;

            result.Add(periodicCollectorName);
        }
        
        // The order follows HashSet enumeration, which is not specified, so the run order in
        // Collect should not be relied on.
        return [..result];
    }
}
