/*
 * Averages the battery level of the given readings and rounds up; with no readings it returns 0.
 */
using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region Battery level sub cooker

public sealed class BatteryLevelSubCooker : IBatteryLevelSubCooker
{
	public Task<int> GetAggregate(IEnumerable<BatteryEntity> batteryEntities)
	{
        var list = batteryEntities.ToList();
        if (list.Count == 0)
			return Task.FromResult(0);
		// Rounding is upward, so levels 50 and 51 average 50.5 and give 51.
		return Task.FromResult((int)Math.Ceiling(list.Select(x => x.Level).Average()));
    }
}
#endregion
