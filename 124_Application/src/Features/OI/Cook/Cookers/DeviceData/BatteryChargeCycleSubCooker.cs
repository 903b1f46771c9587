using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region bcd

// Period aggregator — sums battery discharge over the entire period,
// accounting for gaps by seeding from the last reading before or at TimePeriod.StartTime
public sealed class BatteryChargeCycleSubCooker(IGenericRepository<BatteryEntity> repository) : IBatteryChargeCycleSubCooker
{
	public async Task<ChargeCycle> GetAggregate(IEnumerable<BatteryEntity> batteryEntities, TimePeriod period)
	{
		// With no reading at or before the period start, the result is zero.
		BatteryEntity? last = await repository.GetBeforeOrAt(period.StartTime);
		if (last is null)
		{
			return new ChargeCycle
			{
				TotalDischargeTimeSec = 0,
				TotalDischarge = 0,
			};
		}
		int disCount = 0;
		TimeSpan disTime = TimeSpan.Zero;
		// Each reading in the period is compared with the one
		// before it, starting from the seed.
		foreach (var item in batteryEntities)
		{
			if (last.Level > item.Level)
			{
				disCount += last.Level - item.Level;
				// Only the intervals in which the level fell add time. For example, a fall from 80
				// to 77 over 10 minutes adds 3 and 600 seconds.
				disTime += item.CreatedAt - last.CreatedAt;
			}
			last = item;
		}

		return new ChargeCycle
		{
			TotalDischargeTimeSec = (int)disTime.TotalSeconds,
			TotalDischarge = disCount,
		};
	}
}
#endregion
