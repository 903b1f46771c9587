/*
 * Builds one device data record per cook period. The period's battery rows are loaded once and
 * passed to the battery sub-cookers, while the storage and cellular sub-cookers query by period
 * themselves. The record is added to the cook result only when its level aggregate is positive.
 * OnCookSuccess then removes battery rows older than the context's retention period.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

public sealed class DeviceDataCooker : ICooker
{
    private readonly IBatteryHealthSubCooker _healthSubCooker;
    private readonly IBatteryLevelSubCooker _levelSubCooker;
    private readonly IBatteryChargePatternSubCooker _chargePatternSubCooker;
    private readonly IBatteryChargeTypeSubCooker _batteryChargeTypeSubCooker;
    private readonly IBatteryChargeCycleSubCooker _batteryChargeCycleSubCooker;


    private readonly IGenericRepository<BatteryEntity> _repository;

    private readonly IFreeStorageSubCooker _freeStorageSubCooker;
    private readonly ICellularDurationSubCooker _cellularDurationSubCooker;
    private readonly ILogger<DeviceDataCooker> _logger;


    public DeviceDataCooker(
        IBatteryHealthSubCooker healthSubCooker,
        IBatteryLevelSubCooker levelSubCooker,
        IBatteryChargePatternSubCooker chargePatternSubCooker,
        IBatteryChargeTypeSubCooker batteryChargeTypeSubCooker,
        IBatteryChargeCycleSubCooker batteryChargeCycleSubCooker,
        IGenericRepository<BatteryEntity> repository,
        IFreeStorageSubCooker freeStorageSubCooker,
        ICellularDurationSubCooker cellularDurationSubCooker,
        ILogger<DeviceDataCooker> logger)
    {
        _healthSubCooker = healthSubCooker;
        _levelSubCooker = levelSubCooker;
        _batteryChargeTypeSubCooker = batteryChargeTypeSubCooker;
        _batteryChargeCycleSubCooker = batteryChargeCycleSubCooker;
        _chargePatternSubCooker = chargePatternSubCooker;
        _repository = repository;
        _freeStorageSubCooker = freeStorageSubCooker;
        _cellularDurationSubCooker = cellularDurationSubCooker;
        _logger = logger;
    }

    public async Task Cook(CookContext context, CookResult result, CancellationToken token = default)
    {
        // These rows are fetched once, and the same list goes to the level, charge type, charge
        // cycle, charge pattern and health sub-cookers.
        var entityBatteries = await _repository.GetByPeriod(context.Period, token);

        // Device: network
        // Get connectivity duration in seconds during that period
        var connectivityAggregateSeconds =
            await _cellularDurationSubCooker.GetAggregate(context.Period);
        // Get duration of roaming condition in seconds during that period 
        var roamingDurationSeconds = connectivityAggregateSeconds.Item1;


        // The global-qualified name is needed because, inside the namespace ending in DeviceData,
        // the bare name DeviceData means that namespace. The awaits below run one after another in
        // the order written.
        var deviceData = new global::Application.Features.OI.Cook.DeviceData
        {
            StartTime = context.Period.StartTime.ToUnixTimeMilliseconds(),
            Level = await _levelSubCooker.GetAggregate(entityBatteries),
            ChargeType = await _batteryChargeTypeSubCooker.GetAggregate(entityBatteries, context.Period),
            ChargeCycle = await _batteryChargeCycleSubCooker.GetAggregate(entityBatteries, context.Period),
            ChargePattern = await _chargePatternSubCooker.GetAggregate(entityBatteries, context.Period),

            // No source for this one
            Temperature = 0,
            BatteryHealth = await _healthSubCooker.GetAggregate(entityBatteries),

            // Device: storage
            // Get free storage collected when period was ended
            FreeStorage = await _freeStorageSubCooker.GetAggregate(context.Period),

            // Device: network
            RoamingDuration = roamingDurationSeconds
        };

        // A level of zero or less drops the whole record, including the storage and roaming values
        // already computed.
        if (deviceData.Level > 0)
        {
            _logger.LogDebug("Device data cook yielded: {Raw}", deviceData);
            result.DeviceDatas.Add(deviceData);
        }
    }

    public async Task OnCookSuccess(CookContext context)
    {
        // The count the repository returns is the number that gets logged.
        var deleted = await _repository.DeleteBefore(context.RetentionPeriod);
        _logger.LogInformation("Deleted {N} battery raw(s) from database", deleted);
    }
}
