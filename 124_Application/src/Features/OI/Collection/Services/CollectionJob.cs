/*
 * Wraps CollectionService as a job. PreRun stores the current time under last_collection_time, Run
 * executes the periodic collectors, and PostRun stores the next scheduled time.
 */
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Domain.Extensions;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Collection.Services;

public sealed class CollectionJob(CollectionService service, IKeyValueStore keyValueStore,IOptionsMonitor<ProfOiConfig> options) : IJob
{
    public async Task PreRun()
    {
        await keyValueStore.Set("last_collection_time",
            DateTimeOffset.Now);
    }

    public async Task Run()
    {
        await service.Collect();
    }

    public async Task PostRun()
    {
        // RightPeriod receives the configured CollectorPeriod in minutes, and only the second item
        // of the pair it returns is saved as next_collection_time.
        var pair = DateTimeOffset.Now.RightPeriod(TimeSpan.FromMinutes(options.CurrentValue.Composite.CollectionConfigs
            .CollectorPeriod));
        
        await keyValueStore.Set("next_collection_time", pair.Item2);
    }
}
