using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.Location;

/// <summary>
/// Builds the <see cref="LocationData"/> list for OI. The cook period is split into at most
/// <c>MaxLocationReadingsPerHour</c> slots. Each slot gets the latest location, cellular and Wi-Fi readings
/// seen in it, together with the time the cellular signal was lost during the slot.
/// </summary>
public sealed class LocationCooker(
	IGenericRepository<LocationEntity> locationRepository,
	IGenericRepository<CellularSignalEntity> cellularRepository,
	IGenericRepository<WifiEntity> wifiRepository,
	IKeyValueStore globalEntity,
	ILogger<LocationCooker> logger) : ICooker
{
	private const string NO_CARRIER = "NO_CARRIER";

	private const string LAST_LOCATION = "location_lastSigLoc";

	private readonly IGenericRepository<LocationEntity> _locationRepository = locationRepository;

	private readonly IGenericRepository<CellularSignalEntity> _cellularRepository = cellularRepository;

	private readonly IGenericRepository<WifiEntity> _wifiRepository = wifiRepository;

	private readonly IKeyValueStore _keyValueStore = globalEntity;

	private readonly ILogger<LocationCooker> _logger = logger;

	private int _locationThreshold;

	private int _maxSpots;

	public async Task Cook(CookContext context, CookResult result, CancellationToken token = default)
	{
		// The threshold is compared against the distance from Coordinate.DistanceTo, and the slot
		// count sets the minimum gap between listed entries in CompareLocSig.
		_locationThreshold = context.Profile.CollectionConfigs.LocationThreshold;
		_maxSpots = context.Profile.CollectionConfigs.MaxLocationReadingsPerHour;

		//Pull the device state observed during the period
		List<LocationEntity> locationRaws = await _locationRepository.GetByPeriod(context.Period, token);
		List<CellularSignalEntity> cellularRaws = await _cellularRepository.GetByPeriod(context.Period, token);
		List<WifiEntity> wifiRaws = await _wifiRepository.GetByPeriod(context.Period, token);

		//`last` is the previous entry, `fall` the entry stored from the previous run,
		//and `List` collects the output
		LocationData? last = await GetLastLocation();
		LocationData? fall = last;
		// The previous entry is listed only once a later slot differs from it, so output lags one
		// slot behind the readings.
		List<LocationData> List = [];

		//Each slot inherits the device state observed at that instant
		foreach (TimePeriod timePeriod in context.Period.Split(_maxSpots))
		{
			// Slot bounds are inclusive at both ends here, so a reading exactly on a boundary can
			// count for two adjacent slots.
			LocationEntity? locationRaw = locationRaws.LastOrDefault(x => x.CreatedAt >= timePeriod.StartTime && x.CreatedAt <= timePeriod.EndTime);
			CellularSignalEntity? cellularSignal = cellularRaws.LastOrDefault(x => x.CreatedAt >= timePeriod.StartTime && x.CreatedAt <= timePeriod.EndTime);
			WifiEntity? wifiSignal = wifiRaws.LastOrDefault(x => x.CreatedAt >= timePeriod.StartTime && x.CreatedAt <= timePeriod.EndTime);

			// Slots with no reading of any kind are skipped, so the previous entry is carried
			// across the gap.
			if (locationRaw is null && cellularSignal is null && wifiSignal is null)
			{
				continue;
			}

			LocationData currentData = GetLocationData(timePeriod, locationRaw, cellularSignal, wifiSignal);
			// This value is in seconds and is turned into minutes only when the entry is listed.
			currentData.DropOutDuration = GetDropDuration(cellularRaws, timePeriod);

			if (last != null)
			{
				//The reading changed and the previous entry was not stored by the previous run:
				//list the previous entry with its drop-out in minutes
				if (CompareLocSig(last, currentData) && fall != last)
				{
					// For example, 150 seconds of drop-out becomes 3 minutes after rounding.
					last.DropOutDuration = (int)Math.Round(last.DropOutDuration / 60.0);
					List.Add(last);
				}
				else if (!CompareLocSig(last, currentData))
				{
					// When the reading is unchanged, its drop-out and record count are folded into
					// the previous entry, which then stands for the merged slots.
					last.DropOutDuration += currentData.DropOutDuration;
					last.RecordCount += currentData.RecordCount;
					continue;
				}
			}

			last = currentData;
		}

		//The final entry goes first
		if (last != null && fall != last)
		{
			// The entry still open at the end of the period is listed even though no later slot
			// closed it.
			last.DropOutDuration = (int)Math.Round(last.DropOutDuration / 60.0);
			List.Insert(0, last);
		}
		result.LocationDatas.AddRange(List);
		_logger.LogDebug("Location cook yielded: {@Data}", List);
	}

	private async Task<LocationData?> GetLastLocation()
	{
		string? laststring = await _keyValueStore.Get(LAST_LOCATION);
		if (laststring == null)
		{
			return null;
		}
		// A stored value that is not valid JSON makes the deserializer throw, and the whole cook
		// fails.
		return System.Text.Json.JsonSerializer.Deserialize<LocationData>(laststring);
	}

	private static LocationData GetLocationData(TimePeriod timePeriod, LocationEntity? locationRaw, CellularSignalEntity? cellularSignal, WifiEntity? wifiSignal) => new()
	{
		CollectedDate = timePeriod.StartTime.ToUnixTimeMilliseconds(),
		Coordinate = locationRaw?.Latitude is not null ? new Coordinate(locationRaw.Latitude, locationRaw.Longitude) : null,
		NetworkGen = cellularSignal?.DataNetworkType ?? string.Empty,
		CellularCarrier = cellularSignal?.Carrier ?? NO_CARRIER,
		CellularSignalStrength = cellularSignal?.SignalStrength ?? 0,
		SignalQuality = 0,
		BeOrEcnoOrSnr = 0,
		BandOrFrequency = 0,
		DropOutDuration = 0,
		WifiHashKey = wifiSignal?.Hash ?? int.MinValue,
		WifiSignalStrength = wifiSignal?.SignalStrength ?? 0,
		IsRoaming = cellularSignal?.IsRoaming ?? false,
		RecordCount = 75
	};

	private static int GetDropDuration(IList<CellularSignalEntity> cellularRaws, TimePeriod timePeriod)
	{
		if (cellularRaws.Count == 0)
		{
			return 0;
		}

		//The connectivity reading valid at the start of the slot, if the signal had already
		//dropped before it began
		CellularSignalEntity? last = cellularRaws.LastOrDefault(r => r.CreatedAt < timePeriod.StartTime);
		// The end bound is exclusive here, unlike the slot selection in Cook.
		List<CellularSignalEntity> inSlot = [.. cellularRaws.Where(r => r.CreatedAt >= timePeriod.StartTime && r.CreatedAt < timePeriod.EndTime)];

		double Totalduration = 0;
		foreach (CellularSignalEntity cellularSignal in inSlot)
		{
			//Clamped to the slot start, in case reads were missed at the start of the slot
			if (last is not null)
			{
				DateTimeOffset recordedAt = last.CreatedAt < timePeriod.StartTime ? timePeriod.StartTime : last.CreatedAt;
				if (IsDropout(last))
				{
					// The time is credited from the later of the previous reading and the slot
					// start, up to this reading, and only while that previous reading showed a
					// drop.
					Totalduration += (cellularSignal.CreatedAt - recordedAt).TotalMilliseconds;
				}
			}
			last = cellularSignal;
		}

		//The state active at the end of the slot summed out to the slot end
		if (last is not null && last.CreatedAt < timePeriod.EndTime && IsDropout(last))
		{
			Totalduration += (timePeriod.EndTime - (last.CreatedAt < timePeriod.StartTime ? timePeriod.StartTime : last.CreatedAt)).TotalMilliseconds;
		}

		// Whole seconds, truncated, and capped so the cast to int cannot overflow.
		return (int)Math.Min(int.MaxValue, Totalduration / 1000);
	}

	/// <summary>
	/// A reading with no carrier never counts as a drop, only a carrier with a signal strength
	/// below 1.
	/// </summary>
	private static bool IsDropout(CellularSignalEntity r) => r.Carrier != NO_CARRIER && r.SignalStrength < 1;

	private bool CompareLocSig(LocationData lastData, LocationData currentData)
	{
		// Integer division: 4 slots give 15 minutes, while more than 60 slots give 0, and zero
		// slots throw.
		int spotMinute = 60 / _maxSpots;
		if (currentData.CollectedDate - lastData.CollectedDate < TimeSpan.FromMinutes(spotMinute).TotalMilliseconds)
		{
			// A change smaller than one slot spacing never starts a new entry.
			return false;
		}
		if (currentData.CollectedDate - lastData.CollectedDate > TimeSpan.FromDays(1).TotalMilliseconds)
		{
			return true;
		}
		if (GetSignalStrengthCategory(currentData.CellularSignalStrength, currentData.NetworkGen) !=
			GetSignalStrengthCategory(lastData.CellularSignalStrength, lastData.NetworkGen))
		{
			return true;
		}
		if (GetSignalStrength(currentData.WifiSignalStrength) != GetSignalStrength(lastData.WifiSignalStrength))
		{
			return true;
		}
		if (lastData.Coordinate == currentData.Coordinate)
		{
			return false;
		}
		if (lastData.Coordinate == null || currentData.Coordinate == null)
		{
			return true;
		}

		return CompareDistance(lastData.Coordinate, currentData.Coordinate);
	}

	/// <summary>
	/// Category 0 means no signal, 4 means an unknown network type, and 1 to 3 run from strong to
	/// weak.
	/// </summary>
	private static int GetSignalStrengthCategory(int signalStrength, string networkGen) => signalStrength == 0 ? 0 : networkGen == NetworkSpeed.UNKNOWN.Name ? 4 : GetSignalStrength(signalStrength);

	private static int GetSignalStrength(int signalStrength) => signalStrength >= 2 ? 1 : signalStrength >= 1 ? 2 : 3;

	private bool CompareDistance(Coordinate lastData, Coordinate newData) => newData.DistanceTo(ref lastData) > _locationThreshold;

	public async Task OnCookSuccess(CookContext context)
	{
		int deletedCount = await _locationRepository.DeleteBefore(context.RetentionPeriod);
		_logger.LogInformation("Deleted {N} location raw(s) from database", deletedCount);
		deletedCount = await _cellularRepository.DeleteBefore(context.RetentionPeriod);
		_logger.LogInformation("Deleted {N} cellular raw(s) from database", deletedCount);
	}
}
