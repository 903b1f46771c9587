using Application.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region Battery health sub cooker

// Immediate aggregator — latest health in hundredths of a percent of the design capacity
// Reports full health when the design capacity is unknown or below the reported health
public sealed class BatteryHealthSubCooker(IExternalApi<BatteryInfo> batteryInfoApi) : IBatteryHealthSubCooker
{
	public async Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities)
	{
		var last = batteryEntities.LastOrDefault();
		if (last is null)
			return 0;

		// Only the first item from the external source is used. A missing item or capacity counts
		// as unknown.
		int designCapacity = (await batteryInfoApi.Fetch().FirstOrDefaultAsync())?.DesignCapacity ?? 0;
		if (last.Health > designCapacity || designCapacity == 0)
			return 10000;

		// For example, a health of 2700 against a design capacity of 3000 gives 9000, meaning
		// 90.00%.
		return (10000 * last.Health) / designCapacity;
	}
}
#endregion
