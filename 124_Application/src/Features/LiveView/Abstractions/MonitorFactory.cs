/*
 * Picks a monitor from the dependency injection container for a topic. GetMonitor sends non-custom
 * topics to a lookup by StandardMonitorKind and custom topics to a lookup by Source. The Source
 * match ignores case and knows only "xts" and "json". Event monitors are resolved separately, by
 * StandardEventsMonitorKind, to IEventMonitor of the matching info type. A kind or source with no
 * branch yields null instead of an exception. GetRequiredService throws when a matched type is not
 * registered. Whether each call returns a new or a shared instance depends on how the type was
 * registered, not on this class. The two static arrays list every kind of each enum paired with
 * its topic id.
 */
using System.Collections.Immutable;

using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Primitives;
using Application.Features.LiveView.Monitors.CustomMonitors;
using Application.Features.LiveView.Monitors.StandardMonitors;

using Domain.ValueObjects;

using Microsoft.Extensions.DependencyInjection;

namespace Application.Features.LiveView.Abstractions;

public sealed class MonitorFactory
{
    private readonly IServiceProvider _sp;

    /// <summary>
    /// One pair for every StandardMonitorKind value, with the TopicId taken from the enum's integer
    /// value; a kind whose value is 3 pairs with TopicId 3. Renumbering the enum therefore changes
    /// the topic ids.
    /// </summary>
    public static readonly ImmutableArray<(TopicId, StandardMonitorKind)> STANDARD_MONITORS =
        [.. Enum.GetValues<StandardMonitorKind>().Select(kind => (new TopicId((int)kind), kind))];

    /// <summary>
    /// Built the same way from StandardEventsMonitorKind, so each event kind's topic id is its
    /// integer enum value.
    /// </summary>
    public static readonly ImmutableArray<(TopicId, StandardEventsMonitorKind)> STANDARD_EVENT_MONITORS =
        [.. Enum.GetValues<StandardEventsMonitorKind>().Select(kind => (new TopicId((int)kind), kind))];

    public MonitorFactory(IServiceProvider sp)
    {
        _sp = sp;
    }

    public IPeriodicMonitor GetMonitor(TopicIdentifier id)
    {
        // Non-custom topics are resolved by Kind alone; Source is not read on this path.
        if (!id.IsCustom)
            return GetStandardMonitor(id.Kind);

        return GetCustomMonitor(id);
    }

    private IPeriodicMonitor GetCustomMonitor(TopicIdentifier id)
    {
        // Lower-casing makes "XTS" and "xts" both match. Any other source gives null, which
        // callers of GetMonitor must handle.
        return id.Source.ToLowerInvariant() switch
        {
            "xts" => _sp.GetRequiredService<XtSocketMonitor>(),
            "json" => _sp.GetRequiredService<JsonMonitor>(),
            _ => null
        };
    }

    private IPeriodicMonitor GetStandardMonitor(StandardMonitorKind kind)
    {
        // Each kind maps to exactly one concrete monitor type. A value with no branch, such as one
        // added to the enum later, returns null.
        return kind switch
        {
            StandardMonitorKind.LOCATION => _sp.GetRequiredService<LocationMonitor>(),
            StandardMonitorKind.CPU => _sp.GetRequiredService<CpuMonitor>(),
            StandardMonitorKind.USED_MEMORY => _sp.GetRequiredService<UsedMemoryMonitor>(),
            StandardMonitorKind.SPEED_KPH => _sp.GetRequiredService<SpeedMonitorKph>(),
            StandardMonitorKind.SPEED_MPH => _sp.GetRequiredService<SpeedMonitorMph>(),
            StandardMonitorKind.USED_STORAGE => _sp.GetRequiredService<UsedStorageMonitor>(),
            StandardMonitorKind.BATTERY_LEVEL => _sp.GetRequiredService<BatteryLevelMonitor>(),
            StandardMonitorKind.BATTERY_HEALTH => _sp.GetRequiredService<BatteryHealthMonitor>(),
            StandardMonitorKind.BATTERY_CHANGE => _sp.GetRequiredService<BatteryNetChangeMonitor>(),
            StandardMonitorKind.BATTERY_DROP => _sp.GetRequiredService<BatteryDropChangeMonitor>(),
            StandardMonitorKind.BATTERY_GAIN => _sp.GetRequiredService<BatteryGainChangeMonitor>(),
            StandardMonitorKind.BATTERY_CAPACITY => _sp.GetRequiredService<BatteryCurrentCapacityMonitor>(),
            StandardMonitorKind.BATTERY_TEMPERATURE_F => _sp.GetRequiredService<BatteryTemperatureFMonitor>(),
            StandardMonitorKind.BATTERY_TEMPERATURE_C => _sp.GetRequiredService<BatteryTemperatureCMonitor>(),
            StandardMonitorKind.HOURLY_DROP => _sp.GetRequiredService<HourlyDropMonitor>(),
            StandardMonitorKind.TOTAL_DROP => _sp.GetRequiredService<TotalDropMonitor>(),
            StandardMonitorKind.VIRUS_SCAN => _sp.GetRequiredService<VirusScanMonitor>(),
            StandardMonitorKind.REBOOT_COUNT => _sp.GetRequiredService<RebootCountMonitor>(),
            StandardMonitorKind.NETWORK_SWITCH => _sp.GetRequiredService<NetworkSwitchMonitor>(),
            StandardMonitorKind.CELL_SIGNAL => _sp.GetRequiredService<CellSignalMonitor>(),
            StandardMonitorKind.CELL_NET_TYPE => _sp.GetRequiredService<CellNetTypeMonitor>(),
            StandardMonitorKind.CELL_BAND => _sp.GetRequiredService<CellBandMonitor>(),
            StandardMonitorKind.CELL_SINR => _sp.GetRequiredService<CellSinrMonitor>(),
            StandardMonitorKind.CELL_RSRP => _sp.GetRequiredService<CellRsRpMonitor>(),
            StandardMonitorKind.CELL_RSRQ => _sp.GetRequiredService<CellRsRqMonitor>(),
            StandardMonitorKind.CELL_CARRIER => _sp.GetRequiredService<CellCarrierMonitor>(),
            StandardMonitorKind.CELL_TOWER_LIST => _sp.GetRequiredService<CellTowerListMonitor>(),
            StandardMonitorKind.CELL_TOWER_CONNECTED => _sp.GetRequiredService<CellTowerConnectedMonitor>(),
            StandardMonitorKind.WIFI_SIGNAL => _sp.GetRequiredService<WifiSignalMonitor>(),
            StandardMonitorKind.WIFI_SSID => _sp.GetRequiredService<WifiSsidMonitor>(),
            StandardMonitorKind.WIFI_BSSID => _sp.GetRequiredService<WifiBssidMonitor>(),
            StandardMonitorKind.WIFI_AVAILABLE_ACCESS_POINTS => _sp.GetRequiredService<WifiAvailableAccessPointsMonitor>(),
            StandardMonitorKind.WIFI_DISCONNECTS => _sp.GetRequiredService<WifiDisconnectsMonitor>(),
            StandardMonitorKind.WIFI_CHANNEL => _sp.GetRequiredService<WifiChannelMonitor>(),
            StandardMonitorKind.BLUETOOTH => _sp.GetRequiredService<BluetoothMonitor>(),
            _ => null
        };
    }

    /// <summary>
    /// Resolves by the closed generic interface for each info type, so the container's registration
    /// for that info type decides which implementation is returned.
    /// </summary>
    public IEventMonitor GetStandardEventMonitors(StandardEventsMonitorKind kind)
    {
        return kind switch
        {
            StandardEventsMonitorKind.FOREGROUND_APP => _sp.GetRequiredService<IEventMonitor<ForegroundAppInfo>>(),
            StandardEventsMonitorKind.BATTERY_DISCHARGE => _sp.GetRequiredService<IEventMonitor<BatteryInfo>>(),
            StandardEventsMonitorKind.DEVICE_DROP => _sp.GetRequiredService<IEventMonitor<DeviceDropInfo>>(),
            _ => null
        };
    }
}
