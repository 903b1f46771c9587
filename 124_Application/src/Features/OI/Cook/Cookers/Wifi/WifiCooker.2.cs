using Application.Abstractions;
using Application.Features.OI.Collection.Abstractions;
using Domain.Entities;
using Domain.Enums;
using Microsoft.Extensions.Logging;

namespace Application.Features.OI.Cook.Cookers.Wifi;

/// <summary>
/// Wi-Fi cooker that processes Wi-Fi records over a time period and produces both
/// Wi-Fi information and Wi-Fi data DTOs.
/// </summary>
public sealed class WifiCooker(
    IGenericRepository<WifiEntity> wifiRepository,
    IGenericRepository<WifiDefinitionEntity> wifiDefRepository,
    ILogger<WifiCooker> logger
) : ICooker
{
    // Existing wifi definitions currently available in the database.
    // This is to reduce database call overheads.
    private List<WifiDefinitionEntity> _existingWifiDefinitions = [];

    // Wifi definitions created during cooking that are not yet saved to the database.
    private readonly List<WifiDefinitionEntity> _newWifiDefinitions = [];

    /// <summary>
    /// Processes Wi-Fi records within a period and produces Wi-Fi information and data DTOs.
    /// </summary>
    /// <param name="context">Cook context containing period and execution context.</param>
    /// <param name="result">Result object where generated Wi-Fi DTOs are appended.</param>
    /// <param name="token">Optional <see cref="CancellationToken"/> used for repository queries.</param>
    /// <returns>A task representing the asynchronous cook operation.</returns>
    public async Task Cook(CookContext context, CookResult result, CancellationToken token = default)
    {
        // The definition cache is only loaded when empty, and OnCookSuccess clears it after
        // saving, so each successful cycle reloads it from the database on the next Cook.
        if (_existingWifiDefinitions.Count == 0)
        {
            _existingWifiDefinitions = await wifiDefRepository.GetAll(token);
        }

        var wifiDatas = new Dictionary<int, WifiData>();
        var wifiDefinitions = new Dictionary<int, WifiInfo>();
        var wifiEntities = new List<WifiEntity>();

        // The last record before the period is prepended so the connection active at the period
        // start is counted from that record's time, not lost.
        var prevWifi = await wifiRepository.GetBefore(context.Period.StartTime, token);
        if (prevWifi is not null)
        {
            wifiEntities.Add(prevWifi);
        }

        wifiEntities.AddRange(
            await wifiRepository.GetByPeriod(context.Period, token)
        );

        // Iterate through raw wi-fi.
        WifiEntity? prev = null;
        foreach (var wifi in wifiEntities)
        {
            // Before we proceed, we check whether the device disconnected from the wi-fi.
            // If it is disconnected, we tie it to the previous wi-fi and proceed.
            if (wifi.IsDisconnected())
            {
                // Only the first disconnect after a connected record counts; repeated disconnect
                // records are skipped because prev stays on the first disconnect.
                if (prev is not null && !prev.IsDisconnected())
                {
                    OnWifiChanged(wifi, prev, wifiDatas);
                    prev = wifi;
                }
                continue;
            }

            // Get existing wi-fi definition. It contains the unique identification of the wi-fi.
            var existingWifi = _existingWifiDefinitions.LastOrDefault(x => x.Hash == wifi.Hash);

            // IF: The wi-fi frequency changed (usually 2.4ghz to 5ghz)
            // OR: The wi-fi no longer located was mobile hotspot (iPhone, iPad, Mac, etc.)
            // THEN: We need to create a newer wi-fi definition.
            if (existingWifi is null ||
                existingWifi.IsMetered != wifi.IsMetered ||
                existingWifi.Frequency != wifi.Frequency.GetWifiFrequency())
            {
                // A definition is emitted when the hash is unknown or its metered flag or
                // frequency band differs from the cached definition for that hash.
                OnWiFiDefinitionChanged(wifi, context.Period, wifiDefinitions);
            }

            // Once we deal with the definition value updates, we check if the actual wi-fi has changed.
            // The hash key is a unique identification of the Wi-Fi change;
            // whenever we detected a different hash key, it means that the device had changed the wi-fi.
            if (prev?.Hash != wifi.Hash)
            {
                // A hash change closes the previous network's interval: it gains one disconnect
                // and the seconds up to this record.
                OnWifiChanged(wifi, prev, wifiDatas);
            }

            // Update wi-fi duration
            if (wifiDatas.TryGetValue(wifi.Hash, out var data))
            {
                // For a repeated hash, time since prev is added; if prev was a disconnect,
                // GetDuration returns 0, so the gap while disconnected is not counted.
                data.ConnectedDurationSec += GetDuration(wifi, prev);
            }
            else
            {
                // Compute average signal strength
                var signalAverages = wifiEntities
                    .Where(x => x.Bssid == wifi.Bssid &&
                                x.Ssid == wifi.Ssid &&
                                x.Hash == wifi.Hash)
                    .Select(x => x.SignalStrength)
                    .ToList();

                // Add it to the results but not update the existing, this means no duration update
                wifiDatas.Add(wifi.Hash, new WifiData()
                {
                    StartTime = context.Period.StartTime.ToUniversalTime().ToUnixTimeMilliseconds(),
                    HashKey = wifi.Hash,
                    ConnectedDurationSec = 0,
                    DisconnectCount = 0,
                    AverageSignalStrength = signalAverages.Count == 0
                        ? 0
                        : (int)Math.Ceiling(signalAverages.Average()),
                });
            }

            // prev is updated only for connected records here; a disconnect becomes prev only when
            // it follows a connected record.
            prev = wifi;
        }

        // Outputs are keyed by hash, so each network appears at most once per cycle even if seen
        // several times.
        result.WifiInfos.AddRange(wifiDefinitions.Values);
        result.WifiDatas.AddRange(wifiDatas.Values);
        logger.LogDebug("Wi-Fi definition cooker yielded: {@Data}", wifiDefinitions.Values);
        logger.LogDebug("Wi-Fi info cooker yielded: {@Data}", wifiDatas.Values);
    }

    // Appends wi-fi definition to the wi-fi definition map.
    private void OnWiFiDefinitionChanged(
        WifiEntity wifi,
        TimePeriod contextPeriod,
        Dictionary<int, WifiInfo> wifiDefinitions
    )
    {
        var def = wifi.AsDefinition();
        wifiDefinitions[wifi.Hash] = new WifiInfo()
        {
            StartTime = contextPeriod.StartTime.ToUniversalTime().ToUnixTimeMilliseconds(),
            Ssid = wifi.Ssid,
            Hash = wifi.Hash,
            Bssid = new Domain.ValueObjects.Bssid(wifi.Bssid).AsBytes(),
            Frequency = wifi.Frequency.GetWifiFrequency(),
            IsMetered = wifi.IsMetered,
        };
        // The new definition is added to the cache so later records with the same hash and
        // properties don't emit it again, and so OnCookSuccess persists it.
        _existingWifiDefinitions.Add(def);
        _newWifiDefinitions.Add(def);
    }

    // Appends wi-fi data on connection change
    private static void OnWifiChanged(WifiEntity current, WifiEntity? previous, Dictionary<int, WifiData> wifiDatas)
    {
        // Nothing is attributed when there is no previous connected record, so the dictionary
        // lookups below never run for a missing key in that case.
        if (previous is null || previous.IsDisconnected())
        {
            return;
        }

        // Increment disconnect count whenever the hash keys do not match
        // the disconnect count is tied to the previous wi-fi data on so to speak.
        var key = previous.Hash;
        wifiDatas[key].DisconnectCount++;
        wifiDatas[key].ConnectedDurationSec += GetDuration(current, previous);
    }

    // Gets the duration between two wi-fi data.
    private static int GetDuration(WifiEntity current, WifiEntity? previous)
    {
        if (previous is not null && !previous.IsDisconnected())
        {
            // Whole seconds between records; e.g. 12:00:00 to 12:05:30 gives 330.
            return (int)(current.CreatedAt - previous.CreatedAt).TotalSeconds;
        }

        return 0;
    }

    /// <summary>
    /// Called once the cook cycle is successful. This is typically where the caller saves the cooked data.
    /// </summary>
    /// <param name="context">The context of the cooked data.</param>
    public async Task OnCookSuccess(CookContext context)
    {
        // Save it to the database.
        foreach (var def in _newWifiDefinitions)
        {
            // Only definitions created during cooking are inserted, not those loaded from the
            // database at the start of Cook.
            await wifiDefRepository.Insert(def);
        }
        _newWifiDefinitions.Clear();
        // Clearing forces a fresh load from the database on the next Cook.
        _existingWifiDefinitions.Clear();

        // Delete definitions before x-hours.
        var del = await wifiDefRepository.DeleteBefore(context.RetentionPeriod);
        logger.LogInformation("Deleted {N} wi-fi definitions(s) from database", del);

        // Delete raw before x-hours.
        del = await wifiRepository.DeleteBefore(context.RetentionPeriod);
        logger.LogInformation("Deleted {N} wi-fi raw(s) from database", del);
    }
}
