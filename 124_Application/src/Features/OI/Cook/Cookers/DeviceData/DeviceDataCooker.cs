/*
 * Reads the battery readings for the context's period once and passes the same list to each
 * battery sub-cooker, which each reduce it to one field. Free storage is read separately from the
 * period alone. The record is added to the result only when its level is positive. After a
 * successful cook, OnCookSuccess deletes battery readings older than the retention period.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class DeviceDataCooker(
    IBatteryHealthSubCooker healthSubCooker,
    IBatteryLevelSubCooker levelSubCooker,
    IBatteryChargePatternSubCooker chargePatternSubCooker,
    IBatteryChargeTypeSubCooker batteryChargeTypeSubCooker,
    IBatteryChargeCycleSubCooker batteryChargeCycleSubCooker,
    IGenericRepository<BatteryEntity> repository,
    IFreeStorageSubCooker freeStorageSubCooker,
    ILogger<DeviceDataCooker> logger) : ICooker
{
    public async Task Cook(
        CookContext context,
        CookResult result,
        CancellationToken token = default)
    {
        var entities = await repository.GetByPeriod(context.Period, token);

        // The fully qualified name is needed because the enclosing namespace is also called
        // DeviceData, so the bare name would resolve to that namespace.
        var raw = new global::Application.Features.OI.Cook.DeviceData
        {
            StartTime = context.Period.StartTime.ToUnixTimeMilliseconds(),
            Level = await levelSubCooker.GetAggregate(entities),
            ChargeType = await batteryChargeTypeSubCooker.GetAggregate(entities, context.Period),
            ChargeCycle = await batteryChargeCycleSubCooker.GetAggregate(entities, context.Period),
            ChargePattern = await chargePatternSubCooker.GetAggregate(entities, context.Period),
            Temperature = 0,
            BatteryHealth = await healthSubCooker.GetAggregate(entities),
            FreeStorage = await freeStorageSubCooker.GetAggregate(context.Period),
        };

        // A level of zero or below drops the whole record, so every other field computed above is
        // discarded.
        if (raw.Level > 0)
        {
            logger.LogDebug("Device data cook yielded: {Raw}", raw);
            result.DeviceDatas.Add(raw);
        }
    }

    public async Task OnCookSuccess(
        CookContext context)
    {
        var count = await repository.DeleteBefore(context.RetentionPeriod);
        logger.LogInformation("Deleted {N} battery raw(s) from database", count);
    }
}
