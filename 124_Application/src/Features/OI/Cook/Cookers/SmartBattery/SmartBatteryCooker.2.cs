using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.SmartBattery;

/// <summary>
/// Smart battery cooker that processes raw smart battery records over a time period
/// and produces aggregated smart battery DTOs.
/// </summary>
public sealed class SmartBatteryCooker(
    IGenericRepository<SmartBatteryEntity> repository,
    ILogger<SmartBatteryCooker> logger
) : ICooker
{
    /// <summary>
    /// Processes smart battery records for a given time period and produces aggregated
    /// smart battery DTOs grouped by slot and battery identifier.
    /// </summary>
    /// <param name="context">Cook context containing the time period and execution context.</param>
    /// <param name="result">Result object where generated smart battery DTOs are appended.</param>
    /// <param name="token">Optional <see cref="CancellationToken"/> used for repository queries.</param>
    /// <returns>A task representing the asynchronous cook operation.</returns>
    public async Task Cook(CookContext context, CookResult result, CancellationToken token = default)
    {
        var slotMap = new Dictionary<int, SlotInfo>();
        var batteryIdMap = new Dictionary<string, SmartBatteryData>();
        var raws = await repository.GetByPeriod(context.Period, token);

        foreach (var raw in raws)
        {
            // One SlotInfo is kept per slot; it accumulates readings while the same battery stays
            // in that slot.
            if (!slotMap.TryGetValue(raw.Slot, out var info))
            {
                // Add it to the slot map for updating every iteration
                slotMap.Add(raw.Slot, GetSlotInfo(raw, null));
            }
            else if (info.BatteryId == raw.BatteryId)
            {
                // Update slot related data that were not moved to the battery map
                if (raw.CurrentCharge >= info.CurrentCharge)
                {
                    // Equal charges fall in this branch and add 0, so a flat reading counts as
                    // neither gain nor discharge.
                    info.ChargeGain += raw.CurrentCharge - info.CurrentCharge;
                }
                else
                {
                    // Discharge time is the span from the previous reading to this lower one; e.g.
                    // readings 60000 ms apart with charge 900 then 850 add 60000 ms and 50 mAh.
                    info.DischargeTime += raw.CreatedAt.ToUnixTimeMilliseconds() - info.Time;
                    info.DischargeLevel += info.CurrentCharge - raw.CurrentCharge;
                }

                info.Time = raw.CreatedAt.ToUnixTimeMilliseconds();
                info.CycleCount = raw.CycleCount;
                info.CurrentCharge = raw.CurrentCharge;
                // Integer percentage, truncated; e.g. 850 of 1000 mAh gives 85. A CurrentCapacity
                // of 0 would throw DivideByZeroException.
                info.ChargeLevel = raw.CurrentCharge * 100 / raw.CurrentCapacity;
            }
            else
            {
                // Move the current slot to the battery map
                await MoveSlotToBatteryMap(batteryIdMap, info, context);
                // A different battery id in the slot closes the old battery's figures and starts a
                // fresh SlotInfo from this reading.
                slotMap.Remove(info.Slot);
                slotMap.Add(raw.Slot, GetSlotInfo(raw, null));
            }
        }

        // At this point, we need to move the battery infos that are still in the slot map
        if (slotMap.Count > 0)
        {
            // Slots still open at the end of the period are flushed so their last battery is
            // reported.
            foreach (var batteryInfo in slotMap.Values)
            {
                await MoveSlotToBatteryMap(batteryIdMap, batteryInfo, context);
            }
        }

        result.SmartBatteryDatas.AddRange(batteryIdMap.Values);
        logger.LogDebug("Smartbattery cooker yielded: {@Data}", batteryIdMap.Values);
    }

    /// <summary>
    /// Called once the cook cycle is successful. This is typically where cleanup takes place.
    /// </summary>
    /// <param name="context">The context of the cooked data.</param>
    public async Task OnCookSuccess(CookContext context)
    {
        // Delete raw before x-hours.
        var deleted = await repository.DeleteBefore(context.RetentionPeriod);
        logger.LogInformation("Deleted {N} smart battery raw(s) from database", deleted);
    }

    private async Task MoveSlotToBatteryMap(
        Dictionary<string, SmartBatteryData> batteryIdMap,
        SlotInfo slotInfo,
        CookContext context
    )
    {
        // Records are re-read for every flushed slot to average the capacity of that battery id.
        var raws = await repository.GetByPeriod(context.Period); // Can't use the provided CT since this method maps to the result immediately

        // Entries are keyed by battery id, so each battery keeps its own figures; the cycle count
        // and charge level are taken from its latest run, the rest is summed.
        if (batteryIdMap.TryGetValue(slotInfo.BatteryId, out var batteryData))
        {
            batteryData.CycleCount = slotInfo.CycleCount;
            batteryData.ChargeGain += slotInfo.ChargeGain;
            batteryData.ChargeLevel = slotInfo.ChargeLevel;
            batteryData.DischargeTime += slotInfo.DischargeTime;
            batteryData.DischargeLevel += slotInfo.DischargeLevel;
            return;
        }

        var capacities = raws
            .Where(x => x.BatteryId == slotInfo.BatteryId)
            .Select(x => x.CurrentCapacity)
            .ToList();

        var smartBatteryData = new SmartBatteryData()
        {
            StartTime = context.Period.StartTime.ToUnixTimeMilliseconds(),
            MfgBatteryId = slotInfo.BatteryId,
            DischargeLevel = slotInfo.DischargeLevel,
            DischargeTime = slotInfo.DischargeTime,
            ChargeGain = slotInfo.ChargeGain,
            ChargeLevel = slotInfo.ChargeLevel,
            CycleCount = slotInfo.CycleCount,
            RemoveCount = 0,
            CurrentCapacity = capacities.Count > 0
                ? (int)capacities.Average()
                : 0,
        };

        batteryIdMap.Add(slotInfo.BatteryId, smartBatteryData);
    }

    private static SlotInfo GetSlotInfo(SmartBatteryEntity current, SmartBatteryEntity? prev)
    {
        // With no previous reading, start time and level default to the current reading, so gain,
        // discharge and discharge time all start at 0.
        var dischargeTime = prev?.CreatedAt ?? current.CreatedAt;
        var level = prev?.CurrentCharge ?? current.CurrentCharge;

        return new SlotInfo()
        {
            Slot = current.Slot,
            BatteryId = current.BatteryId,
            Time = current.CreatedAt.ToUnixTimeMilliseconds(),
            CycleCount = current.CycleCount,
            ChargeLevel = current.CurrentCharge * 100 / current.CurrentCapacity,
            CurrentCharge = current.CurrentCharge,
            CurrentCapacity = current.CurrentCapacity,
            ChargeGain = current.CurrentCharge > level
                ? current.CurrentCharge - level
                : 0,
            DischargeLevel = current.CurrentCharge < level
                ? level - current.CurrentCharge
                : 0,
            DischargeTime = current.CurrentCharge < level
                ? (long)(current.CreatedAt - dischargeTime).TotalMilliseconds
                : 0,
        };
    }
}

/// <summary>
/// Represents aggregated smart battery information for a specific slot,
/// including charge status and lifecycle metrics.
/// </summary>
public record SlotInfo
{
    /// <summary>Physical slot number where the battery is installed.</summary>
    public required int Slot { get; set; }

    /// <summary>Unique battery identifier.</summary>
    public required string BatteryId { get; set; } = string.Empty;

    /// <summary>Unix epoch (ms) of the last update.</summary>
    public required long Time { get; set; }

    /// <summary>Number of charge/discharge cycles.</summary>
    public required int CycleCount { get; set; }

    /// <summary>Current charge level percentage (0–100).</summary>
    public required int ChargeLevel { get; set; }

    /// <summary>Current charge level in mAh.</summary>
    public required int CurrentCharge { get; set; }

    /// <summary>Current battery capacity in mAh.</summary>
    public required int CurrentCapacity { get; set; }

    /// <summary>Cumulative charge gained during charging (mAh).</summary>
    public required int ChargeGain { get; set; }

    /// <summary>Cumulative charge lost during discharging (mAh).</summary>
    public required int DischargeLevel { get; set; }

    /// <summary>Cumulative time spent discharging (ms).</summary>
    public required long DischargeTime { get; set; }
}
