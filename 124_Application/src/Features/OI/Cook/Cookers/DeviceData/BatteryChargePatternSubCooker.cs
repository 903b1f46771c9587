using Application.Abstractions;
using Domain.Entities;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region Battery Charge pattern sub cooker

// Period aggregator – counts plug-in sessions as bad (kept at full charge for over 30 minutes), optimal or plain spots
// seeds "last battery" from the BatteryEntity repo before or at the period start, and tracks overcharge across runs via kv store
public sealed class BatteryChargePatternSubCooker(IKeyValueStore keyValueStore, IGenericRepository<BatteryEntity> repository, ILogger<BatteryChargePatternSubCooker> logger) : IBatteryChargePatternSubCooker
{
	private readonly IKeyValueStore _keyValueStore = keyValueStore;
	private readonly IGenericRepository<BatteryEntity> _repository = repository;
	private readonly ILogger<BatteryChargePatternSubCooker> _logger = logger;

	public async Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period)
	{
		// An empty period returns early, so the stored overcharge time is left unchanged.
		if (batteryEntities.ToList().Count == 0)
			return 0;

		BatteryEntity? last = await _repository.GetBeforeOrAt(period.StartTime);
		// A Plugged value above 1 is treated as plugged in. A null seed reads as unplugged.
		bool isPlugged = last?.Plugged > 1;
		// A session already open at the period start was counted by the previous run.
		bool wasCounted = isPlugged;
		DateTimeOffset overChargedTimestamp = await _keyValueStore.Get<DateTimeOffset>("last_overcharge") ?? DateTimeOffset.UnixEpoch;
		// The Unix epoch stands for no overcharge in progress, which lets a full-charge session
		// carry over from the previous run.
		bool isOvercharged = overChargedTimestamp > DateTimeOffset.UnixEpoch;
		int spotCount = 0;
		int badCount = 0;
		int optimalCount = 0;
		foreach (var item in batteryEntities)
		{
			if (item.Plugged > 1)
			{
				if (!isPlugged)
					isPlugged = true;

				// The time of the first reading at 100% while plugged marks the start of the
				// overcharge.
				if (item.Level == 100 && !isOvercharged)
				{
					isOvercharged = true;
					overChargedTimestamp = item.CreatedAt;
				}
			}
			else
			{
				if (isOvercharged)
				{
					if (!wasCounted)
					{
						if (item.CreatedAt - overChargedTimestamp > TimeSpan.FromMinutes(30))
							badCount++;
						else
							optimalCount++;
					}

					isOvercharged = false;
					overChargedTimestamp = DateTimeOffset.UnixEpoch;
				}
				else if (isPlugged && !wasCounted)
					spotCount++;

				isPlugged = false;
				wasCounted = false;
			}
		}

		// A session still open at the end of the period is counted against the period end. Its
		// overcharge start is still stored below, so the next run carries it on without counting it again.
		if (isPlugged && !wasCounted)
		{
			if (isOvercharged)
			{
				if (period.EndTime - overChargedTimestamp > TimeSpan.FromMinutes(30))
					badCount++;
				else
					optimalCount++;
			}
			else
			{
				spotCount++;
			}
		}
		_logger.LogDebug("Bad: {C1}, Spot: {C2}, Optimal: {C3}", badCount, spotCount, optimalCount);
		await _keyValueStore.Set("last_overcharge", overChargedTimestamp);
		// The counts are packed 4 bits apart: bad in bits 0 to 3, spot in bits 4 to 7, optimal
		// from bit 8 on. Any count above 15 spills into the next field.
		return badCount + (spotCount << 4) + (optimalCount << 8);
	}
}
#endregion
