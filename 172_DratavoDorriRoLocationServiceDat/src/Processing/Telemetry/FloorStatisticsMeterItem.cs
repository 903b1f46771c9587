using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using FloorStatistics = Dratavo.DorriRo.LocationService.Framework.Contracts.Locations.FloorStatistics;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Processing.Telemetry;

/// <summary>
/// Represents data for floor statistics telemetry that can be routed through the MobiControl data pipeline.
/// </summary>
internal sealed class FloorStatisticsMeterItem : MeterItem, IFloorStatisticsMeterItem
{
    /// <summary>
    /// This one-second fallback is used when the configured interval is zero or negative.
    /// </summary>
    private const int DefaultFloorStatisticsTelemetryUpdateIntervalSeconds = 1;

    internal const string TotalMeterName = "total";
    internal const string ConnectedMeterName = "connected";
    internal const string ManagedMeterName = "managed";

    internal const string PrefixName = "FloorStatistics";

    /// <summary>
    /// Gets short name of this device telemetry meter item.
    /// This name limited to 13 chars.
    /// </summary>
    public override string ShortName => PrefixName;

    private DateTime? _lastCollectionTime;
    /// <summary>
    /// Guid.Empty is the key for the totals across all floors.
    /// </summary>
    private IReadOnlyDictionary<Guid, FloorStatisticsModel> _computedStatistics = new Dictionary<Guid, FloorStatisticsModel>();

    /// <summary>
    /// Interval between updates of telemetry in measuring period
    /// </summary>
    private TimeSpan _refreshPeriod;

    /// <summary>
    /// Location ids that are monitored by telemetry meters
    /// </summary>
    private readonly HashSet<Guid> _monitoredLocationIds = new () { Guid.Empty };

    private readonly object _syncObject = new();

    private IFloorStatisticsProvider Provider { get; }

    public FloorStatisticsMeterItem(
        IMeterFactory factory,
        IFloorStatisticsProvider provider,
        IOptionsMonitor<FloorStatisticsSettings> settings) : base(factory)
    {
        Provider = provider;
        // The settings callback below can replace the period at any time. Update reads whichever
        // value is current.
        _refreshPeriod = GetFloorTelemetryUpdateInterval(settings.CurrentValue);

        // Applying the change immediately at runtime
        settings.OnChange(x => _refreshPeriod = GetFloorTelemetryUpdateInterval(x));

        // Gauges without a location id report the aggregate stored under Guid.Empty.
        Meter.CreateObservableGauge(
            name: TotalMeterName,
            observeValue: () =>
            {
                var map = (FloorStatisticsModel item) => item.Total;
                return CreateMeasurement(map);
            });
        Meter.CreateObservableGauge(
            name: ConnectedMeterName,
            observeValue: () =>
            {
                var map = (FloorStatisticsModel item) => item.Connected;
                return CreateMeasurement(map);
            });
        Meter.CreateObservableGauge(
            name: ManagedMeterName,
            observeValue: () =>
            {
                var map = (FloorStatisticsModel item) => item.Managed;
                return CreateMeasurement(map);
            });
    }

    /// <summary>
    /// Gets floor statistics
    /// </summary>
    /// <returns>A list of <see cref="FloorStatisticsModel"/></returns>
    public IReadOnlyDictionary<Guid, FloorStatisticsModel> Update()
    {
        var now = DateTime.UtcNow;
        // This is a lock-free fast path. Each gauge callback calls Update, so without it one
        // metrics collection would query the provider three times or more.
        if (_lastCollectionTime.HasValue && now - _lastCollectionTime <= _refreshPeriod)
        {
            return _computedStatistics;
        }

        lock (_syncObject)
        {
            // The first test can pass when another thread computed just before we got the lock
            if (_lastCollectionTime.HasValue && now - _lastCollectionTime <= _refreshPeriod)
            {
                return _computedStatistics;
            }
            
            // The lock makes sure only one thread queries the provider per refresh period.
            var statistics = BuildStatistics(Provider.GetStatistics());
            // Per-floor gauges are created while the lock is held, so the same floor never gets
            // gauges twice.
            CreateFloorMeters(statistics.Keys);
            
            // The dictionary is published whole, so readers on the fast path never see a partially
            // built dictionary.
            Interlocked.Exchange(ref _computedStatistics, statistics);
            // The time stamp is set after the new statistics are published, so a reader that sees
            // a fresh time also sees the new data.
            _lastCollectionTime = now;
        }

        return _computedStatistics;
    }

    /// <summary>
    /// Create meters for the collection of floors and create metric gauges for all floor ids.
    /// New floors will be ignored unless required to avoid leaking new observable gauges.
    /// </summary>
    /// <param name="locationsIds">A collection of floor ids.</param>
    private void CreateFloorMeters(IEnumerable<Guid> locationsIds)
    {
        // HashSet.Add acts as the filter, so only ids seen for the first time pass. Gauges are
        // never removed, so a floor that disappears keeps reporting 0.
        var newIds = locationsIds.Where(_monitoredLocationIds.Add);
        foreach (var locationId in newIds)
        {
            // Each gauge captures its location id and reads the latest statistics on each
            // collection.
            Meter.CreateObservableGauge(
                name: $"{TotalMeterName} ({locationId})",
                observeValue: () => CreateMeasurement(item => item.Total, locationId));
            Meter.CreateObservableGauge(
                name: $"{ConnectedMeterName} ({locationId})",
                observeValue: () => CreateMeasurement(item => item.Connected, locationId));
            Meter.CreateObservableGauge(
                name: $"{ManagedMeterName} ({locationId})",
                observeValue: () => CreateMeasurement(item => item.Managed, locationId));
        }
    }

    private static TimeSpan GetFloorTelemetryUpdateInterval(FloorStatisticsSettings config)
    {
        // Treat negative values as misconfigured values and instead use default
        var refreshPeriodSeconds = config.FloorStatisticsTelemetryUpdateIntervalSeconds <= 0
            ? DefaultFloorStatisticsTelemetryUpdateIntervalSeconds
            : config.FloorStatisticsTelemetryUpdateIntervalSeconds;

        return TimeSpan.FromSeconds(refreshPeriodSeconds);
    }

    private static Dictionary<Guid, FloorStatisticsModel> BuildStatistics(IEnumerable<FloorStatistics> floorStatistics)
    {
        var models = new Dictionary<Guid, FloorStatisticsModel>();
        var total = 0;
        var connected = 0;
        var managed = 0;

        foreach (var floor in floorStatistics)
        {
            var stats = floor.Devices;
            // Floors without device statistics are left out and get no gauges.
            if (stats == null)
            {
                continue;
            }
            
            // This throws on a duplicate location id. A floor keyed by Guid.Empty would also
            // collide with the aggregate entry added below.
            models.Add(floor.LocationId, new FloorStatisticsModel(
                stats.TotalDevices,
                stats.ConnectedDevices,
                stats.ManagedDevices));

            // The sums are plain int additions, which wrap silently in the default unchecked
            // context.
            total += stats.TotalDevices;
            connected += stats.ConnectedDevices;
            managed += stats.ManagedDevices;
        }

        // The aggregate goes in last, so an empty input still yields a single all-zero total
        // entry.
        models.Add(Guid.Empty, new FloorStatisticsModel(total, connected, managed));

        return models;
    }

    /// <summary>
    /// Creates a meter measurement.
    /// </summary>
    /// <param name="map">A function to map a floor statistics model to a measurement</param>
    /// <param name="locationId">Location id. Default value indicates that all locations</param>
    /// <returns>A measurement for a specific location</returns>
    private Measurement<int> CreateMeasurement(Func<FloorStatisticsModel, int> map, Guid locationId = default)
    {
        // Every observation may trigger a refresh, so gauges report data that is at most one
        // refresh period old.
        var statuses = Update();
        // A floor missing from the latest statistics reports 0 instead of its last known value.
        return statuses.TryGetValue(locationId, out var item)
            ? new Measurement<int>(map(item))
            : new Measurement<int>(0);
    }
}
