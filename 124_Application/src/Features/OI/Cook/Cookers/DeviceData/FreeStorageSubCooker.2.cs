/*
 * Reports free internal storage for a period as the InternalFree of the last storage row the
 * repository returns, or 0 when the period has no rows.
 */
using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class FreeStorageSubCooker : IFreeStorageSubCooker
{
    private readonly IGenericRepository<StorageUsageEntity> _repository;

    public FreeStorageSubCooker(IGenericRepository<StorageUsageEntity> repository)
    {
        _repository = repository;
    }

    public async Task<long> GetAggregate(TimePeriod period)
    {
        var rawsPeriod = await _repository.GetByPeriod(period);
        var lastPeriodItem = rawsPeriod.LastOrDefault();
        return lastPeriodItem?.InternalFree ?? 0;
    }
}
