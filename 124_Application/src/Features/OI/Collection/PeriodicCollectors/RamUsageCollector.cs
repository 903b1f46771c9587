/*
 * Records each memory sample from the external API as a RamUsageEntity holding total and free
 * values. Used memory is not stored and would have to be derived as Total minus Free.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class RamUsageCollector(IExternalApi<MemoryInfo> api,
    IGenericRepository<RamUsageEntity> repository) 
    : ICollector<RamUsageEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            await repository.Insert(new RamUsageEntity
            {
                Total = info.Total,
                Free = info.Free
            }, token);
        }
    }
}
