using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region Battery Charge Type sub cooker

// Period aggregator — measures time spent plugged in, in 4-minute units, ignoring gaps of 30 minutes or more
// accounting for gaps by seeding from the last reading before or at TimePeriod.StartTime
public sealed class BatteryChargeTypeSubCooker(IGenericRepository<BatteryEntity> repository) : IBatteryChargeTypeSubCooker
{
	public async Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period)
	{
		TimeSpan targetSpan = TimeSpan.FromMinutes(30);
		BatteryEntity? last = await repository.GetBeforeOrAt(period.StartTime);
		if (last is null)
			return 0;
		TimeSpan acChargeSpan = TimeSpan.Zero;
		// Each reading in the period is compared with the one before it, starting from the seed.
		foreach (var item in batteryEntities)
		{
			if (last.Plugged > 1)
			{
				TimeSpan currentSpan = item.CreatedAt - last.CreatedAt;
				// A gap of 30 minutes or more is dropped entirely, not clamped to 30 minutes.
				if (currentSpan < targetSpan)
					acChargeSpan += currentSpan;
			}
			last = item;
		}
		// Rounded to the nearest 4-minute unit. For example, 6 minutes (360000 ms) gives 2. The
		// int cast overflows past about 24.8 days.
		return ((int)acChargeSpan.TotalMilliseconds + 240000 / 2) / 240000;
	}
}
#endregion
