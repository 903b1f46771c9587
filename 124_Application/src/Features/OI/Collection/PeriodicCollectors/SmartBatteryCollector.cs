using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Collection.PeriodicCollectors;

/// <summary>
/// Periodic collector for <see cref="SmartBatteryInfo"/> facts.
/// </summary>
public sealed class SmartBatteryCollector : ICollector<SmartBatteryEntity>
{
    private readonly IExternalApi<SmartBatteryInfo> _api;
    private readonly IGenericRepository<SmartBatteryEntity> _repository;

    public SmartBatteryCollector(IExternalApi<SmartBatteryInfo> api,
        IGenericRepository<SmartBatteryEntity> repository)
    {
        _api = api;
        _repository = repository;
    }

    /// <summary>
    /// Writes one entity per item the API yields. An empty sequence stores nothing, and
    /// cancellation stops between items.
    /// </summary>
    public async Task Collect(CancellationToken token)
    {
        await foreach (var smartBatteryInfo in _api.Fetch().WithCancellation(token))
        {
            var entity = new SmartBatteryEntity
            {
                Slot = smartBatteryInfo.Slot,
                PackageName = smartBatteryInfo.PackageName,
                BatteryId = smartBatteryInfo.BatteryId,
                CurrentCapacity = smartBatteryInfo.CurrentCapacity,
                CurrentCharge = smartBatteryInfo.CurrentCharge,
                CycleCount = smartBatteryInfo.CycleCount
            };

            await _repository.Insert(entity, token);
        }
    }
}
