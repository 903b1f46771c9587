/*
 * Reads battery samples from the external API and inserts one BatteryEntity per sample, passing
 * the token to the stream and to each insert.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

public sealed class BatteryCollector(
    IGenericRepository<BatteryEntity> repository,
    IExternalApi<BatteryInfo> api) 
    : ICollector<BatteryEntity>
{
    public async Task Collect(CancellationToken token)
    {
        await foreach (var info in api.Fetch().WithCancellation(token))
        {
            // Temperature is never read from the sample and is always stored as 0; Plugged is kept
            // as its integer cast.
            await repository.Insert(new BatteryEntity
            {
                Level = info.Level,
                Health = info.Health,
                Plugged = (int)info.Plugged,
                Temperature = 0
            }, token);
        }
    }
}
