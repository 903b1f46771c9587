/*
 * Turns the raw Wi-Fi connection records of one period into per-network data keyed by hash, plus
 * definition records for networks that are new or whose metered flag or frequency band changed.
 * Cook walks the last record before the period and then the period's records in order. Each record
 * starts a state that lasts until the next record, and OnWifiChanged and GetDuration credit the
 * elapsed seconds to the previous network. Known definitions are cached in a field that Cook fills
 * and extends and OnCookSuccess writes back and clears.
 */
using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.Wifi;
using System.Collections.Generic;

public sealed class WifiCooker : ICooker
{
	private readonly IGenericRepository<WifiEntity>           _wifiRepository;
	private readonly IGenericRepository<WifiDefinitionEntity> _wifiDefRepository;
	private readonly ILogger<WifiCooker>                      _logger;

	/// <summary>
	/// Shared by Cook and OnCookSuccess: loaded from the repository when empty, appended to by
	/// OnWiFiDefinitionChanged, and cleared only after it has been saved.
	/// </summary>
	private List<WifiDefinitionEntity> _existingWifiDefinitions = [];

	/// <summary>
	/// Definitions added by OnWiFiDefinitionChanged that are not yet stored; OnCookSuccess inserts and clears them.
	/// </summary>
	private readonly List<WifiDefinitionEntity> _newWifiDefinitions = [];

	public WifiCooker(
		IGenericRepository<WifiEntity>           wifiRepository,
		IGenericRepository<WifiDefinitionEntity> wifiDefRepository,
		ILogger<WifiCooker>                      logger)
	{
		this._wifiRepository    = wifiRepository;
		this._wifiDefRepository = wifiDefRepository;
		this._logger            = logger;
	}

	public async Task Cook(CookContext context, CookResult result, CancellationToken token = new())
	{
		// A cache that is already filled is reused, while an empty one is reloaded on every call,
		// including when the repository returned nothing.
		this._existingWifiDefinitions = this._existingWifiDefinitions.Count != 0
										? this._existingWifiDefinitions
										: await this
												   ._wifiDefRepository
												   .GetAll(token);

		var wifiData        = new Dictionary<int, WifiData>();
		var wifiDefinitions = new Dictionary<int, WifiInfo>();

		var allWifis = new List<WifiEntity>();
		// The last record before the period gives the state at its start, so the time connected
		// before the first in-period record is still counted, clamped to the period start.
		var prevWifi = await this._wifiRepository.GetBefore(context.Period.StartTime, token);

		if (prevWifi != null) allWifis.Add(prevWifi);

		allWifis.AddRange(await this._wifiRepository.GetByPeriod(context.Period, token));

		WifiEntity? prevEntity = null;

		foreach (var wifi in allWifis)
		{
			// A disconnect closes the interval of the previous connected network. A disconnect
			// that follows another disconnect changes nothing and leaves prevEntity on the earlier
			// record.
			if (wifi.IsDisconnected())
			{
				if (prevEntity is not null && prevEntity.IsDisconnected() == false)
				{
					OnWifiChanged(wifi, prevEntity, wifiData, context.Period.StartTime);

					prevEntity = wifi;
				}

				continue;
			}

			var existingDefinition =
				this._existingWifiDefinitions.LastOrDefault(x => x.Hash == wifi.Hash);

			if (existingDefinition is null         ||
				existingDefinition.IsMetered != wifi.IsMetered ||
				existingDefinition.Frequency != wifi.Frequency.GetWifiFrequency())
			{
				this.OnWiFiDefinitionChanged(wifi, context.Period, wifiDefinitions);
			}

			int? lastHash = prevEntity?.Hash;

			// Switching networks counts one disconnect for the previous network and credits it
			// with the time up to this record.
			if (lastHash != wifi.Hash)
			{
				OnWifiChanged(wifi, prevEntity, wifiData, context.Period.StartTime);
			}

			// Staying on the same network adds the time since the previous record. Example with a
			// period starting at 10:00: A at 9:58, A at 10:05 and B at 10:10 give A 300 s, then
			// 300 s more and one disconnect when B appears.
			if (wifiData.TryGetValue(wifi.Hash, out var data))
			{
				if (lastHash == wifi.Hash)
				{
					data.ConnectedDurationSec += GetDuration(wifi, prevEntity, context.Period.StartTime);
				}
			}
			else
			{
				// The signal is averaged over every loaded record with the same BSSID, SSID and
				// hash, including the pre-period record, and rounded up; 61 and 64 give 62.5, then
				// 63.
				var signals = allWifis.Where(x =>
												 x.Bssid == wifi.Bssid &&
												 x.Ssid  == wifi.Ssid  &&
												 x.Hash  == wifi.Hash).Select(x => x.SignalStrength)
									  .ToList();

				wifiData.Add(wifi.Hash,
							 new WifiData
							 {
								 StartTime             = context.Period.StartTime.ToUniversalTime().ToUnixTimeMilliseconds(),
								 HashKey               = wifi.Hash,
								 ConnectedDurationSec  = 0,
								 DisconnectCount       = 0,
								 AverageSignalStrength = signals.Count == 0 ? 0 : (int)Math.Ceiling(signals.Average()),
							 });
			}

			prevEntity = wifi;
		}

		// The network of the last connected record stays connected until the period ends, so B at
		// 10:10 with the period ending at 11:00 adds 3000 s.
		if (prevEntity is not null &&
			prevEntity.IsDisconnected() == false &&
			wifiData.TryGetValue(prevEntity.Hash, out var wifiEntry))
		{
			wifiEntry.ConnectedDurationSec
				+= (int)(context.Period.EndTime - (prevEntity.CreatedAt < context.Period.StartTime
													   ? context.Period.StartTime
													   : prevEntity.CreatedAt)).TotalSeconds;
		}

		result.WifiInfos.AddRange(wifiDefinitions.Values);
		result.WifiDatas.AddRange(wifiData.Values);

		this._logger.LogDebug("Wi-Fi definition cooker yielded: {@Data}", wifiDefinitions.Values);
		this._logger.LogDebug("Wi-Fi info cooker yielded: {@Data}",       wifiData.Values);
	}

	private void OnWiFiDefinitionChanged(
		WifiEntity wifi,
		TimePeriod contextPeriod,
		Dictionary<int, WifiInfo> wifiDefinitions)
	{
		var definition                  = wifi.AsDefinition();
		wifiDefinitions[wifi.Hash]      = new WifiInfo
				   {
					   StartTime = contextPeriod.StartTime.ToUniversalTime().ToUnixTimeMilliseconds(),
					   Ssid      = wifi.Ssid,
					   Hash      = wifi.Hash,
					   Bssid     = new Bssid(wifi.Bssid).AsBytes(),
					   Frequency = wifi.Frequency.GetWifiFrequency(),
					   IsMetered = wifi.IsMetered,
				   };

		this._existingWifiDefinitions.Add(definition);
		this._newWifiDefinitions.Add(definition);
	}

	/// <summary>
	/// Only a connected previous record is credited. The indexer expects its hash to have an entry
	/// already, which Cook adds for every connected record it visits.
	/// </summary>
	private static void OnWifiChanged(WifiEntity current, WifiEntity? previous, Dictionary<int, WifiData> wifiDatas,
									  DateTimeOffset? periodStart = null)
	{
		if (previous == null                  ||
			previous.IsDisconnected() == true)
		{
			return;
		}

		int hash = previous.Hash;

		wifiDatas[hash].DisconnectCount++;
		wifiDatas[hash].ConnectedDurationSec += GetDuration(current, previous, periodStart);
	}

	/// <summary>
	/// Whole seconds from the previous record, or from the period start if that is later, to the
	/// current record. Returns zero when there is no connected previous record.
	/// </summary>
	private static int GetDuration(WifiEntity current, WifiEntity? previous, DateTimeOffset? periodStart = null)
	{
		if (previous == null || previous.IsDisconnected()) return 0;

		var start = periodStart.HasValue && previous.CreatedAt < periodStart.Value
						? periodStart.Value
						: previous.CreatedAt;

		return (int)(current.CreatedAt - start).TotalSeconds;
	}

	public async Task OnCookSuccess(CookContext context)
	{
		// Only the definitions added during Cook are inserted.
		// Clearing the cache makes the next Cook reload it.
		foreach (var def in this._newWifiDefinitions)
			await this._wifiDefRepository.Insert(def);

		this._newWifiDefinitions.Clear();
		this._existingWifiDefinitions.Clear();

		var deleted = await this._wifiDefRepository.DeleteBefore(context.RetentionPeriod);

		this._logger.LogInformation("Deleted {N} wi-fi definitions(s) from database", deleted);

		deleted = await this._wifiRepository.DeleteBefore(context.RetentionPeriod);

		this._logger.LogInformation("Deleted {N} wi-fi raw(s) from database", deleted);
	}
}
