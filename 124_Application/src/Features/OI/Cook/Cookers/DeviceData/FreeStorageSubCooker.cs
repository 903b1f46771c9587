/*
 * Returns the internal free storage of the last reading that the repository gives for the period,
 * or 0 when the period has no readings.
 */
using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class FreeStorageSubCooker(
    IGenericRepository<StorageUsageEntity> repository) : IFreeStorageSubCooker
{
    public async Task<long> GetAggregate(
        TimePeriod period)
    {
        var entities = await repository.GetByPeriod(period);
        return entities.LastOrDefault()?.InternalFree ?? 0;
    }
}
