using Application.Abstractions;
using Domain.Entities;

namespace Application.Features.OI.Cook.Cookers.DeviceData;

#region Cellular duration sub cooker

// Period aggregator — durations are summed across each connection/roaming spell
// seeds from the last reading before the period so an already-open session is counted
public sealed class CellularDurationSubCooker(IGenericRepository<CellularSignalEntity> repository) : ICellularDurationSubCooker
{
	public async Task<(int, int)> GetAggregate(TimePeriod period)
	{
		List<CellularSignalEntity> list = await repository.GetByPeriod(period);
		if (list.Count == 0)
			return (0, 0);

		bool isLastConnected = false;
		bool isLastRoaming = false;

		CellularSignalEntity? last = await repository.GetBefore(period.StartTime);
		// With no previous reading, or one without a carrier, the first reading in the period
		// becomes the seed. The span before it is then not counted.
		if (last is null || last.Carrier == "NO_CARRIER")
		{
			last = list.First();
		}
		else
		{
			// The seed is moved to the period start, so time before the period is not credited.
			last.CreatedAt = period.StartTime;
			isLastRoaming = last.IsRoaming;
			isLastConnected = true;
		}

		TimeSpan totalRoamSpan = TimeSpan.Zero;
		TimeSpan totalConSpan = TimeSpan.Zero;
		foreach (var item in list)
		{
			// Each interval is credited to the state of the reading that opened it. Time after the
			// last reading up to the period end is not counted.
			TimeSpan span = item.CreatedAt - last.CreatedAt;
			if (isLastRoaming)
				totalRoamSpan += span;
			if (isLastConnected)
				totalConSpan += span;

			isLastRoaming = item.IsRoaming;
			isLastConnected = item.Carrier != "NO_CARRIER";
			last = item;
		}

		// The result is (roaming, connected) in milliseconds. The int cast overflows beyond about
		// 24.8 days.
		return ((int)totalRoamSpan.TotalMilliseconds, (int)totalConSpan.TotalMilliseconds);
	}
}
#endregion
