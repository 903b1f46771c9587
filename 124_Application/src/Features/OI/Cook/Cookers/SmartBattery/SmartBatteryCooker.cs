/*
 * Reduces the period's smart battery readings to one SmartBatteryData per battery. Cook walks the
 * readings in repository order and keeps a SlotInfo per slot. While the same battery stays in the
 * slot, that SlotInfo adds up charge gained, charge lost and the milliseconds spent losing it.
 * When another battery appears in the slot, or the readings run out, MoveSlotToBatteryMap folds
 * the SlotInfo into the per-battery result. OnCookSuccess only prunes old raw readings.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.SmartBattery;
using System.Collections.Generic;

public sealed class SmartBatteryCooker : ICooker
{
	private readonly IGenericRepository<SmartBatteryEntity>     _repository;
	private readonly ILogger<SmartBatteryCooker>                _logger;

	public SmartBatteryCooker(
		IGenericRepository<SmartBatteryEntity>     repository,
		ILogger<SmartBatteryCooker>                logger)
	{
		this._repository  = repository;
		this._logger      = logger;
	}

	public async Task Cook(CookContext context, CookResult result, CancellationToken token = new())
	{
		var slotMap     = new Dictionary<int, SlotInfo>();
		var batteryIdMap = new Dictionary<string, SmartBatteryData>();

		foreach (var raw in await this._repository.GetByPeriod(context.Period, token))
		{
			if (!slotMap.TryGetValue(raw.Slot, out var info))
			{
				// The first reading of a slot only seeds its state, because nothing has been
				// gained or lost yet.
				slotMap.Add(raw.Slot, GetSlotInfo(raw, null));
				continue;
			}

			if (info.BatteryId == raw.BatteryId)
			{
				// Readings of 50, 60 and 45, taken one minute and then two minutes apart, give a
				// gain of 10, a discharge level of 15 and a discharge time of 120000 ms. An equal
				// reading adds zero gain.
				if (raw.CurrentCharge >= info.CurrentCharge)
				{
					info.ChargeGain += raw.CurrentCharge - info.CurrentCharge;
				}
				else
				{
					info.DischargeTime += raw.CreatedAt.ToUnixTimeMilliseconds() - info.Time;
					info.DischargeLevel += info.CurrentCharge - raw.CurrentCharge;
				}

				info.Time          = raw.CreatedAt.ToUnixTimeMilliseconds();
				info.CycleCount    = raw.CycleCount;
				info.CurrentCharge = raw.CurrentCharge;
				// Integer percentage of capacity, so 45 of 60 gives 75.
				info.ChargeLevel   = raw.CurrentCharge * 100 / raw.CurrentCapacity;
				continue;
			}

			// A different battery in the slot closes the old battery's run before a fresh SlotInfo
			// starts for the new battery.
			await this.MoveSlotToBatteryMap(batteryIdMap, info, context);

			slotMap.Remove(info.Slot);
			slotMap.Add(raw.Slot, GetSlotInfo(raw, null));
		}

		// Runs still open when the readings end are flushed here, so the last battery in each slot
		// is counted.
		if (slotMap.Count > 0)
		{
			foreach (var slotInfo in slotMap.Values)
				await this.MoveSlotToBatteryMap(batteryIdMap, slotInfo, context);
		}

		result.SmartBatteryDatas.AddRange(batteryIdMap.Values);

		this._logger.LogDebug("Smartbattery cooker yielded: {@Data}", batteryIdMap.Values);
	}

	public async Task OnCookSuccess(CookContext context)
	{
		var deleted = await this._repository.DeleteBefore(context.RetentionPeriod);

		this._logger.LogInformation("Deleted {N} smart battery raw(s) from database", deleted);
	}
	
	/// <summary>
	/// Results are keyed by battery id, so each battery keeps its own entry. A later run of the same
	/// battery has its gain and discharge summed into that entry, and its cycle count and charge level
	/// replace the stored ones. The period's readings are fetched again on every call and are used
	/// only to average capacity.
	/// </summary>
	private async Task MoveSlotToBatteryMap(Dictionary<string, SmartBatteryData> batteryIdMap,
											SlotInfo                              slotInfo, CookContext context)
	{
		var allEntries = await this._repository.GetByPeriod(context.Period);

		if (batteryIdMap.TryGetValue(slotInfo.BatteryId, out var existing))
		{
			existing.CycleCount = slotInfo.CycleCount;
			existing.ChargeGain += slotInfo.ChargeGain;
			existing.ChargeLevel = slotInfo.ChargeLevel;
			existing.DischargeTime += slotInfo.DischargeTime;
			existing.DischargeLevel += slotInfo.DischargeLevel;
		}
		else
		{
			// Capacity is the truncated mean over all the period's readings for that battery id,
			// in any slot.
			var capacity = allEntries.Where(x => x.BatteryId == slotInfo.BatteryId).Select(x => x.CurrentCapacity)
									 .ToList();

			var data = new SmartBatteryData
					   {
						   StartTime       = context.Period.StartTime.ToUnixTimeMilliseconds(),
						   MfgBatteryId    = slotInfo.BatteryId,
						   DischargeLevel  = slotInfo.DischargeLevel,
						   DischargeTime   = slotInfo.DischargeTime,
						   ChargeGain      = slotInfo.ChargeGain,
						   ChargeLevel     = slotInfo.ChargeLevel,
						   CycleCount      = slotInfo.CycleCount,
						   RemoveCount     = 0,
						   CurrentCapacity = capacity.Count > 0 ? (int)capacity.Average() : 0,
					   };

			batteryIdMap.Add(slotInfo.BatteryId, data);
		}
	}

	/// <summary>
	/// With no previous reading, prevTime and prevCharge equal the current values, so gain,
	/// discharge level and discharge time all start at zero.
	/// </summary>
	private static SlotInfo GetSlotInfo(SmartBatteryEntity current, SmartBatteryEntity? prev)
	{
		var prevTime   = prev?.CreatedAt    ?? current.CreatedAt;
		var prevCharge = prev?.CurrentCharge ?? current.CurrentCharge;

		return new SlotInfo
			   {
				   Slot            = current.Slot,
				   BatteryId       = current.BatteryId,
				   Time            = current.CreatedAt.ToUnixTimeMilliseconds(),
				   CycleCount      = current.CycleCount,
				   ChargeLevel     = current.CurrentCharge * 100 / current.CurrentCapacity,
				   CurrentCharge   = current.CurrentCharge,
				   CurrentCapacity = current.CurrentCapacity,
				   ChargeGain      = current.CurrentCharge > prevCharge ? current.CurrentCharge - prevCharge : 0,
				   DischargeLevel  = current.CurrentCharge < prevCharge ? prevCharge - current.CurrentCharge : 0,
				   DischargeTime = current.CurrentCharge < prevCharge ? (long)(current.CreatedAt - prevTime).TotalMilliseconds : 0L,
			   };
	}
}

/// <summary>
/// Running state of one slot. Time in Unix milliseconds, CurrentCharge, ChargeLevel and CycleCount
/// come from the latest reading, while ChargeGain, DischargeLevel and DischargeTime accumulate.
/// </summary>
public record SlotInfo
{
	public required int    Slot            { get; set; }
	public required string BatteryId       { get; set; } = string.Empty;
	public required long   Time            { get; set; }
	public required int    CycleCount      { get; set; }
	public required int    ChargeLevel     { get; set; }
	public required int    CurrentCharge   { get; set; }
	public required int    CurrentCapacity { get; set; }
	public required int    ChargeGain      { get; set; }
	public required int    DischargeLevel  { get; set; }
	public required long   DischargeTime   { get; set; }
}
