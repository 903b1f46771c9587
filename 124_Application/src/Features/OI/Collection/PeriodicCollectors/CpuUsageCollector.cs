/*
 * Stores each CPU usage sample from the external API as its own row.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class CpuUsageCollector(
    IExternalApi<CpuInfo> api,
    IGenericRepository<CpuUsageEntity> repository) : ICollector<CpuUsageEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            // If Used is a floating value, the cast truncates toward zero, so 42.7 is stored as
            // 42.
            await repository.Insert(new CpuUsageEntity { Used = (long)info.Used }, token);
        }
    }
}
