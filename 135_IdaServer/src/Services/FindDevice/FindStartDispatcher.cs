using System.Collections;
using System.Collections.Concurrent;
using Ida.Server.Common;
using Ida.Server.Common.Models;
using Ida.Server.InsightDB;
using Ida.Server.InsightDB.Interfaces;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using System.Text.Json;
using Landanix.Contracts.Messages.FindDeviceMessages;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Configuration;

namespace Ida.Server.Services.FindDevice;

#pragma warning disable CA1031 // Do not catch general exception types

/// <summary>
/// Dispatches FindStart messages from a per-device attribute cache that is refreshed from the
/// database, on a periodic timer and when a device comes online. Dispose detaches the status
/// handler and stops the timer.
/// </summary>
internal sealed class FindStartDispatcher : FindDeviceMessageDispatcher, IDisposable
{
    private readonly IFindDeviceData                   _findDeviceData;
    private readonly IFindDeviceInspector              _findDeviceInspector;
    private readonly ITimer                            _timer;
    private readonly TimeProvider                      _timeProvider;
    private readonly TimeSpan                          _homeLocationTtl;
    /// <summary>
    /// Keyed by device id. SendStartRequestMessage sends only to ids present here, so a device
    /// whose attributes were never loaded gets no message.
    /// </summary>
    internal readonly ConcurrentDictionary<string, DeviceAttribute> _deviceDataById = [];

    public FindStartDispatcher(
        IFindDeviceData                  findDeviceData,
        IDeviceContextManager            contextManager,
        IConfigurationService            configService,
        IFindDeviceInspector             findDeviceInspector,
        TimeProvider                     timeProvider
        )
        : base(contextManager)
    {
        _findDeviceData      = findDeviceData;
        _findDeviceInspector = findDeviceInspector;
        DeviceContextManager.OnDeviceStatusChanged += OnDeviceStatusChanged;

        IConfigurationSection section = configService.Get().AppConfiguration.GetSection("agent_server");
        // Both settings default when absent: the check runs every 2 hours, and a cached entry
        // counts as fresh for 15 minutes after LastUpdated.
        TimeSpan checkPeriod = section.GetValue("find_device_home_location_check_period", TimeSpan.FromHours(2));
        _homeLocationTtl = section.GetValue("find_device_home_location_ttl", TimeSpan.FromMinutes(15));
        _timeProvider    = timeProvider;
        // The first home location check runs one minute after construction and then once per check
        // period.
        _timer           = timeProvider.CreateTimer(CheckForHomeLocationChange, null, TimeSpan.FromMinutes(1), checkPeriod);
    }

    public override string MessageType => "FindStart";

    #region Public API 

    public override async Task DispatchMessage(DeviceDispatchRequest request)
    {
        if (request is DeviceDispatchFindStartRequest findStartRequest)
        {
            // Nothing to dispatch without device ids
            if (findStartRequest.DeviceIds is not { Count: > 0 })
            {
                return;
            }

            // Attributes must be cached before sending, because SendStartRequestMessage silently
            // skips ids that have no cache entry.
            await LoadAndInitSendAttribute(findStartRequest);

            foreach ( string deviceId in findStartRequest.DeviceIds )
            {
                await SendStartRequestMessage(deviceId);
            }
        }
        else
            throw new ArgumentException("Invalid request type for this dispatcher.", nameof(request));
    }

    #endregion

    #region Private

    public void Dispose()
    {
        _timer.Dispose();
        DeviceContextManager.OnDeviceStatusChanged -= OnDeviceStatusChanged;
    }

    /// <summary>
    /// The task is discarded, so the timer callback does not wait for the check, which logs its own
    /// exceptions.
    /// </summary>
    private void CheckForHomeLocationChange(object? state) => CheckForHomeLocationChangeAsync();

    private async Task CheckForHomeLocationChangeAsync()
    {
        try
        {
            Logger.LogDebug("Periodic home location check");

            HashSet<string> changedDevices = await HomeLocationCheckForTrackedDevices();

            foreach ( string deviceId in changedDevices )
            {
                await SendStartRequestMessage(deviceId);
            }
        }
        catch ( Exception ex )
        {
            Logger.LogError(ex, "Exception during periodic home location check.");
        }
    }

    /// <summary>
    /// Returns a completed task without sending when the device has no cached attributes.
    /// </summary>
    private Task SendStartRequestMessage(string deviceId)
    {
        if ( !_deviceDataById.ContainsKey(deviceId) )
        {
            return Task.CompletedTask;
        }

        FindDeviceBaseMessage message = CreateMessage(deviceId);
        return SendMessageAsync(deviceId, message, default);
    }

    /// <summary>
    /// Throws KeyNotFoundException if the id is not cached. A null or empty home location leaves
    /// the request's HomeLocation unset.
    /// </summary>
    internal FindDeviceBaseMessage CreateMessage(string deviceId)
    {
        if ( !_deviceDataById.TryGetValue(deviceId, out DeviceAttribute? attributes) )
        {
            throw new KeyNotFoundException("Device data not found for Device ID: " + deviceId);
        }

        FindStartRequest request = this.FillBasicMessage<FindStartRequest>();
        request.TrackMode       = TrackMode.FromIsTracked(attributes.IsTracked);
        request.HuntDeviceCount = attributes.HuntDeviceCount;

        if ( attributes.HomeLocation != null && attributes.HomeLocation.Length != 0 )
        {
            request.HomeLocation = new MultiPolygonGeometry(attributes.HomeLocation);
        }

        return request;
    }

    private async Task<HashSet<string>> HomeLocationCheckForTrackedDevices() 
    {
        var changedDevices = new HashSet<string>();

        // Refresh our local snapshot from the database so that devices added or removed
        // since the last check are picked up before we call the Location Service.
        DeviceAttribute[] allAttributes = await _findDeviceData.FetchDeviceAttributesAsync(null);

        // An empty database result returns before the local purge, so cached entries survive a
        // fetch that returns no rows.
        if ( allAttributes.Length == 0 )
        {
            return changedDevices;
        }

        // Purging before the comparison ensures that only devices still in the database can be
        // reported as changed.
        UpdateLocalDeviceAttributes(allAttributes);

        // Location Service requests are limited to devices that have a home location.
        IReadOnlyList<FindStartData> findStartData =
            ConvertToFindStartData(allAttributes.Where(d => d.HasHomeLocation));

        await _findDeviceInspector.FillFindStartData(findStartData, false);

        foreach ( FindStartData findStartResponse in findStartData )
        {
            // Skips devices that are no longer cached.
            if ( !_deviceDataById.TryGetValue(findStartResponse.DeviceId, out DeviceAttribute? deviceAttribute) )
            {
                continue;
            }

            double[][][][] oldBoundaries = deviceAttribute.HomeLocation;
            double[][][][] newBoundaries = findStartResponse.HomeLocation.Boundaries;

            // Tracking mode and timestamp are updated only when the boundaries change, so a
            // tracking change on its own is not sent by this check.
            if ( HomeLocationsDiffer(oldBoundaries, newBoundaries) )
            {
                deviceAttribute.HomeLocation = newBoundaries;
                deviceAttribute.IsTracked = findStartResponse.IsTracked ?? false;
                deviceAttribute.LastUpdated = _timeProvider.GetUtcNow().UtcDateTime;

                changedDevices.Add(findStartResponse.DeviceId);
            }
        }

        return changedDevices;
    }

    /// <summary>
    /// Merges freshly retrieved <see cref="DeviceAttribute"/> rows into the local in-memory dictionary.
    /// Devices present locally but absent from the database result are removed.
    /// </summary>
    private void UpdateLocalDeviceAttributes(IEnumerable<DeviceAttribute> attributes)
    {
        // Arrays are not List<T>, so an array argument is copied here.
        IReadOnlyList<DeviceAttribute> attrs = attributes as List<DeviceAttribute> ?? [.. attributes];

        var newDeviceIds = new HashSet<string>(attrs.Select(d => d.DeviceId));

        // Purge local entries for devices that no longer have attributes in the database.
        foreach ( string oldId in _deviceDataById.Keys.ToList().Where(oldId => !newDeviceIds.Contains(oldId)) )
            _deviceDataById.TryRemove(oldId, out _);

        // Merge new entries and refresh their timestamp.
        SetLastUpdate(attrs);
    }

    /// <summary>
    /// Loads the attributes of the devices in the <see cref="DeviceDispatchFindStartRequest"/>
    /// and retrieves the home location via the Location Service for those devices
    /// that are known to have one.
    /// </summary>
    private async Task LoadAndInitSendAttribute(DeviceDispatchFindStartRequest findStartRequest)
    {
        if ( findStartRequest.DeviceIds is not { Count: > 0 } )
            return;

        DeviceAttribute[]? deviceAttributes =
            JsonSerializer.Deserialize<DeviceAttribute[]>(await _findDeviceData.GetAttributesByDeviceIds(findStartRequest.DeviceIds));

        if ( deviceAttributes is not { Length: > 0 } )
            return;

        SetLastUpdate(deviceAttributes);

        // Only devices listed in DeviceIdsWithHomeLocation are sent to the Location Service. The
        // others are sent with the cached home location, if they have one.
        if ( findStartRequest.DeviceIdsWithHomeLocation.Count > 0 )
        {
            IReadOnlyList<FindStartData> findStartData = ConvertToFindStartData(
                deviceAttributes.Where(attr => findStartRequest.DeviceIdsWithHomeLocation.Contains(attr.DeviceId)).ToList());
            await FillHomeLocationsWithStartAndContextInfo(findStartData, deviceStatusChanged: false);
        }
    }

    // Adds or updates attribute entries in the local dictionary and stamps them with the current time.
    // Entries that already exist keep the home location and tracking mode known so far.
    private void SetLastUpdate(IEnumerable<DeviceAttribute> attributes)
    {
        DateTime updateTime = _timeProvider.GetUtcNow().UtcDateTime;

        foreach ( DeviceAttribute attr in attributes )
        {
            attr.LastUpdated = updateTime;

            // An existing entry is replaced by the new object, but the new object first takes over
            // the home location and tracking mode it held. A row that has just been read therefore
            // does not wipe values that came from the Location Service.
            _deviceDataById.AddOrUpdate(attr.DeviceId, attr, (_, existing) =>
                                          {
                                              // Keep the home location and tracking mode of the existing entry.
                                              attr.HomeLocation = existing.HomeLocation;
                                              attr.IsTracked = existing.IsTracked;
                                              return attr;
                                          });
        }
    }

    // Retrieves home location boundaries and tracking mode from the Location Service
    // and stores them in the local entries of the devices.
    private async Task FillHomeLocationsWithStartAndContextInfo( IReadOnlyList<FindStartData> findStartData,
                                                                 bool deviceStatusChanged )
    {
        await _findDeviceInspector.FillFindStartData(findStartData, deviceStatusChanged);

        foreach ( FindStartData findStartResponse in findStartData )
        {
            if ( !_deviceDataById.TryGetValue(findStartResponse.DeviceId, out DeviceAttribute? deviceAttribute) )
            {
                Logger.LogDebug("No attributes for {DeviceId}", findStartResponse.DeviceId);
                continue;
            }

            deviceAttribute.HomeLocation = findStartResponse.HomeLocation.Boundaries;
            deviceAttribute.IsTracked = findStartResponse.IsTracked ?? false;
            deviceAttribute.LastUpdated = _timeProvider.GetUtcNow().UtcDateTime;
            // Marks the device so that later periodic checks include it in the Location Service
            // request.
            deviceAttribute.HasHomeLocation = true;

            if ( Logger.IsEnabled(LogLevel.Debug) )
                Logger.LogDebug("Home location '{BuildingName}|{FloorName}' for deviceId {DeviceId} boundaries count: {BoundariesCount}",
                                findStartResponse.HomeLocation.BuildingName, findStartResponse.HomeLocation.FloorName,
                                findStartResponse.DeviceId, findStartResponse.HomeLocation.Boundaries.Length);
        }
    }

    /// <summary>
    /// Builds the list of <see cref="FindStartData"/> for the given attributes.
    /// </summary>
    private static List<FindStartData> ConvertToFindStartData(IEnumerable<DeviceAttribute> attributes) =>
        attributes.Select(d => new FindStartData(d.DeviceId,
                                                 new LocationBoundary(d.XsHomeBuilding!, d.XsHomeFloor!))).ToList();

    /// <summary>
    /// Returns <c>true</c> if the two boundary arrays are structurally different and should be
    /// treated as a change. Two <see langword="null"/> values are considered equal (no change);
    /// exactly one <see langword="null"/> is considered a change.
    /// A same-reference or structurally-equal pair returns <c>false</c>.
    /// </summary>
    private static bool HomeLocationsDiffer(double[][][][]? a, double[][][][]? b)
    {
        if ( IsNullOrEmpty(a) && IsNullOrEmpty(b) )
            return false;

        if ( IsNullOrEmpty(a) || IsNullOrEmpty(b) )
            return true;

        // Compares element by element at every nesting level. For example, two separately built
        // arrays holding the same coordinates are equal, so no message is resent.
        return !StructuralComparisons.StructuralEqualityComparer.Equals(a, b);
    }
    
    /// <summary>
    /// Null and zero-length arrays are treated the same, so a change from null to empty is not a
    /// change.
    /// </summary>
    private static bool IsNullOrEmpty(double[][][][]? a) => a == null || a.Length == 0;

    #endregion

    #region Message Dispatching

    internal void OnDeviceStatusChanged(DeviceContext context, bool online)
    {
        // Fire-and-forget. HandleDeviceStatusChangedAsync catches and logs its own exceptions,
        // because nothing awaits this task.
        HandleDeviceStatusChangedAsync(context, online);
    }

    internal async Task HandleDeviceStatusChangedAsync(DeviceContext context, bool online)
    {
        try
        {
            // Nothing to send when the device goes offline.
            if ( !online )
            {
                return;
            }

            DateTime now = _timeProvider.GetUtcNow().UtcDateTime;

            // Reuse the cached entry only while it is still fresh.
            DeviceAttribute? cached = _deviceDataById.TryGetValue(context.DeviceId, out DeviceAttribute? entry)
                                      && entry.LastUpdated > now - _homeLocationTtl
                                          ? entry
                                          : null;

            if ( cached is null )
            {
                DeviceAttribute[] entries = await _findDeviceData.FetchDeviceAttributesAsync(context.DeviceId);

                // No data for this device — nothing to do.
                if ( entries.Length == 0 )
                {
                    return;
                }

                // Caches the row before the Location Service lookup, which writes into the cached
                // entry. If the entry already exists, it keeps its old home location until the
                // lookup replaces it.
                SetLastUpdate(entries);

                // Only the first row returned for the device is used.
                DeviceAttribute attributes = entries[0];

                if ( attributes.HasHomeLocation )
                {
                    await FillHomeLocationsWithStartAndContextInfo(ConvertToFindStartData([attributes]),
                                                                   deviceStatusChanged: true);
                }
            }
            else
            {
                // A fresh entry skips the Location Service and only refreshes the hunt count.
                // LastUpdated is not changed, so the entry still expires when its TTL runs out.
                cached.HuntDeviceCount = await _findDeviceData.FetchDeviceHuntCountAsync(context.DeviceId);
            }

            await SendStartRequestMessage(context.DeviceId);
        }
        catch ( Exception ex )
        {
            Logger.LogError(ex, "Exception while sending FindStart message to device id: '{DeviceId}'.",
                            context.DeviceId );
        }
    }

    #endregion
}
