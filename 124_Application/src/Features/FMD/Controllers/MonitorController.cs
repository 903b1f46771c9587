/*
 * Keeps one summary profile merged from all configured find profiles. It decides when FindFeed
 * responses and risk notifications are sent. Battery and Wi-Fi events are subscribed while
 * profiles exist, and location events while the track mode is not LSTrack. Each event updates
 * FindProfileCache and the at-risk flags, then may trigger an evaluation that picks CRITICAL,
 * NORMAL or no send. Comm disconnects schedule at-risk and lost jobs, and those jobs call back
 * into AtRiskOutOfContact and LostOutOfContact.
 */
using Application.Abstractions;
using Application.Core.DDS;
using Application.Core.Live;
using Application.Core.Options.ServerConfigs;
using Application.Features.FMD.Cache;
using Application.Features.FMD.FindMessages;
using Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;
using Application.Features.FMD.Helpers;
using Application.Features.FMD.Models;
using Application.Features.FMD.Services;
using Domain.Enums;
using Domain.ValueObjects;
using Microsoft.Extensions.Options;

namespace Application.Features.FMD.Controllers;

public class MonitorController
{
    private readonly IOptionsMonitor<FindProfiles> _profiles;
    private readonly IOptionsMonitor<FindConfig> _config;
    private readonly ISender _sender;
    private readonly ILogger<MonitorController> _logger;

    private readonly IEventApi<LocationInfo> _locationApi;
    private readonly IEventApi<BatteryInfo> _batteryApi;
    private readonly IEventApi<NetworkInfo> _networkApi;
    private readonly IKeyValueStore _keyValueStore;
    private readonly IExternalApi<LocationInfo> _api;
    /// <summary>
    /// Set and cleared only by BatteryStateChanged and HomeStateChanged. Either flag being true
    /// makes DeterminePriority return CRITICAL.
    /// </summary>
    private bool _batteryAtRisk = false;
    private bool _locationAtRisk = false;
    /// <summary>
    /// Guards against scheduling the out-of-contact jobs twice for a run of disconnect events. Only
    /// a connected event resets it.
    /// </summary>
    private bool _tasksScheduled = false;
    private readonly ITaskScheduler _scheduler;
    private readonly RiskNotifier _notifier;
    private readonly FindProfileCache _cache;

    /// <summary>
    /// A single instance mutated in place and passed to every FindFeedResponse, so each feed
    /// carries the values current at send time.
    /// </summary>
    private readonly FindSummaryProfile _findSummaryProfile = new("LiteTrack");


    public MonitorController(
        ISender sender,
        IOptionsMonitor<FindProfiles> profiles,
        IOptionsMonitor<FindConfig> config,
        IEventApi<LocationInfo> locationApi,
        IEventApi<BatteryInfo> batteryApi,
        IEventApi<NetworkInfo> networkApi,
        ILogger<MonitorController> logger,
        IKeyValueStore keyValueStore,
        IExternalApi<LocationInfo> api,
        ITaskScheduler scheduler,
        RiskNotifier notifier,
        FindProfileCache cache)
    {
        _profiles = profiles;
        _config = config;
        _sender = sender;
        _logger = logger;
        _locationApi = locationApi;
        _batteryApi = batteryApi;
        _networkApi = networkApi;
        _keyValueStore = keyValueStore;
        _api = api;
        _scheduler = scheduler;
        _notifier = notifier;
        _cache = cache;
    }

    /// <summary>
    /// Copies the timer, gap, location and frequency settings from FindConfig on every call.
    /// Profile-derived values and the battery and Wi-Fi subscriptions are set only when at least
    /// one profile exists.
    /// </summary>
    internal void OnDefaultProfile()
    {
        _findSummaryProfile.DefaultTimer = _config.CurrentValue.DefaultTimer;
        _findSummaryProfile.SendTimeGap = _config.CurrentValue.SendTimeGap;
        _findSummaryProfile.LowSendTimeGap = _config.CurrentValue.LowSendTimeGap;
        _findSummaryProfile.LocationSc = _config.CurrentValue.LocSc;
        _findSummaryProfile.LowLocationSc = _config.CurrentValue.LowLocSc;
        _findSummaryProfile.LocationFrequency = _config.CurrentValue.LocationFrequency;
        _findSummaryProfile.LowLocationFrequency = _config.CurrentValue.LowLocationFrequency;
        _notifier.SetBatteryNotificationConfig(_config.CurrentValue.BatteryNotification);
        _notifier.SetHomeNotificationConfig(_config.CurrentValue.HomeNotification);

        if (_profiles.CurrentValue.Profiles.Length != 0)
        {
            CalcSummaryProfile();
            SubscribeFindMonitors();
        }
    }
    internal async Task<string> GetCurrentTrackMode()
    {
        // LSTrack is kept once set. Any other mode is recomputed from the GPS check on each call.
        if (_findSummaryProfile.Track != "LSTrack")
        {
            _findSummaryProfile.Track = await IsGpsActive() ? "DevTrack" : "LiteTrack";
        }
        return _findSummaryProfile.Track;
    }
    internal void OnProfileUpdation()
    {
        // With no profiles, the monitors are unsubscribed and the summary profile keeps its
        // previous derived values.
        if (_profiles.CurrentValue.Profiles.Length == 0)
        {
            UnSubscribeFindMonitors();
            return;
        }
        SubscribeFindMonitors();
        CalcSummaryProfile();
    }

    internal async Task OnFindStart(FindStart message)
    {
        // Invalid modes stop here, before track mode, home location or any feed is changed.
        if (!FindTrackMode.ALL.Contains(message.TrackMode))
        {
            _logger.LogError("Invalid Track Mode - {Track}", message.TrackMode);
            return;
        }
        // Order matters: the track mode (and location subscription) and the home location are set
        // before the feed is built from the summary profile. The out-of-home check then uses the
        // cached latest location.
        await SetTrackMode(message.TrackMode);
        SetHomeLocation(message.HomeLocation?.GeoLocation);
        await SendFindFeed(priority: PriorityZone.NORMAL, mode: "resp");
        await NotifyOutOfHomeIfNeeded();
    }
    /// <summary>
    /// Unlike OnFindStart, the mode is not validated: any value other than LSTrack goes through the
    /// GPS check. The reply is always CRITICAL.
    /// </summary>
    internal async Task OnFindFeedRequest(string trackMode)
    {
        await SetTrackMode(trackMode);
        await SendFindFeed(priority: PriorityZone.CRITICAL, mode: "resp");
    }
    internal async Task OnTimer()
    {
        await EvaluateFeed(reason: FindFeedEvaluationReason.Timer);
    }
    /// <summary>
    /// Notifies with the merged at-risk config, then removes its own job. _tasksScheduled stays
    /// true, so no new jobs are scheduled until a connected event arrives.
    /// </summary>
    internal async Task AtRiskOutOfContact()
    {
        await _notifier.AtRisk(_findSummaryProfile.AtRiskDisconnectionConfig);
        await _scheduler.RemoveJob<FdCommConnectionAtRiskJob>();
    }
    internal async Task LostOutOfContact()
    {
        await _notifier.Lost(_findSummaryProfile.LostDisconnectionConfig);
        await _scheduler.RemoveJob<FdCommConnectionLostJob>();
    }
    public void CommConnected(bool commEventConnected)
    {
        if (!commEventConnected)
        {
            if (_tasksScheduled == false)
            {
                // Out-of-contact minutes are refreshed from the current profiles first. For
                // example, AtRiskOutOfContact 30 and LostOutOfContact 120 schedule jobs for 30 and
                // 120 minutes from now.
                CalculateOutOfContact();
                var atRiskOutOfContactDelayTime = TimeSpan.FromMinutes(_findSummaryProfile.AtRiskOutOfContact);
                _scheduler.ScheduleJob<FdCommConnectionAtRiskJob>(atRiskOutOfContactDelayTime);
                var lostOutOfContactDelayTime = TimeSpan.FromMinutes(_findSummaryProfile.LostOutOfContact);
                _scheduler.ScheduleJob<FdCommConnectionLostJob>(lostOutOfContactDelayTime);
                _tasksScheduled = true;
            }
        }
        else
        {
            // Reconnecting cancels both pending jobs and re-arms scheduling for the next
            // disconnect.
            _scheduler.RemoveJob<FdCommConnectionAtRiskJob>();
            _scheduler.RemoveJob<FdCommConnectionLostJob>();
            _tasksScheduled = false;
        }
    }
    private void SubscribeFindMonitors()
    {
        // The subscription flag lives in FindProfileCache, which keeps the handlers from being
        // attached twice.
        if (!_cache.IsFindMonitorsSubscribed)
        {
            _batteryApi.EmitEvent += OnBatteryChange;
            _networkApi.EmitEvent += OnWifiChange;
            _cache.SetFindMonitorsSubscribtion(true);
        }
    }
    private void UnSubscribeFindMonitors()
    {
        if (_cache.IsFindMonitorsSubscribed)
        {
            _batteryApi.EmitEvent -= OnBatteryChange;
            _networkApi.EmitEvent -= OnWifiChange;
            _cache.SetFindMonitorsSubscribtion(false);
        }
    }

    private async void OnBatteryChange(object? sender, Common.EventDataArgs<BatteryInfo> e)
    {
        try
        {
            // Repeated reports of an unchanged level are ignored, so notifications and evaluation
            // run only on a real change.
            if (e.Info.Level == _cache.GetLatestBatteryLevel())
                return;

            _logger.LogDebug("Battery change detected");
            _cache.SetLatestBatteryLevel(e.Info.Level);
            // The low-battery notification runs on every level change. A feed evaluation happens
            // only when the level crosses the low threshold in either direction.
            await NotifyLowBatteryIfNeeded(e.Info.Level);
            if (BatteryStateChanged(e.Info.Level))
            {
                _logger.LogDebug("Evaluating FindFeed on battery change");
                await EvaluateFeed(reason: FindFeedEvaluationReason.BatteryChange);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Handling battery change failed");
        }
    }
    private async void OnNewLocation(object? sender, Common.EventDataArgs<LocationInfo> e)
    {
        try
        {
            // The new coordinate is cached first, because NotifyOutOfHomeIfNeeded reads the
            // location from the cache.
            _cache.SetLatestLocation(e.Info.Coordinate);
            _logger.LogDebug("Location change detected");
            await NotifyOutOfHomeIfNeeded();
            // HomeStateChanged runs first on every event because it updates _locationAtRisk. The
            // distance check runs only when the home state did not change.
            if (HomeStateChanged(e.Info.Coordinate) || HasSignificantLocationChange(e.Info.Coordinate))
            {
                _logger.LogDebug("Evaluating FindFeed on location change");
                await EvaluateFeed(reason: FindFeedEvaluationReason.LocationChange);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Handling location change failed");
        }
    }
    private async void OnWifiChange(object? sender, Common.EventDataArgs<NetworkInfo> e)
    {
        try
        {
            if (BssidStateChanged(e.Info))
            {
                _logger.LogDebug("Evaluating FindFeed on Wifi change");
                // The network Name is stored as the latest known BSSID before evaluating, so the
                // same network does not trigger again.
                _cache.SetLatestKnownBssid(e.Info.Name);
                await EvaluateFeed(reason: FindFeedEvaluationReason.BssidChange);
            }
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Handling Wifi change failed");
        }
    }
    private void CalcSummaryProfile()
    {
        CalcBatteryLevelLow();
        CalcHomeLocationCheck();
        CalculateConfigs();
        CalculateOutOfContact();
    }

    private void CalcBatteryLevelLow()
    {
        var batteryLevelLows = _profiles.CurrentValue.Profiles.Select(p => p.BattLvlLow);
        // The highest threshold across profiles wins, so the strictest profile decides. For
        // example, 15 and 20 give 20. With no profiles the threshold is 10.
        _findSummaryProfile.BatteryLevelLow = batteryLevelLows.Any() ? batteryLevelLows.Max() : 10;
    }
    private void CalcHomeLocationCheck()
    {
        // Home checks run if any single profile asks for them.
        _findSummaryProfile.CheckHomeLocation = _profiles.CurrentValue.Profiles.Any(p => p.CheckHomeLocation);
    }
    private void CalculateConfigs()
    {
        _findSummaryProfile.BatteryMsgConfig = NotifyConfig.Combine(_profiles.CurrentValue.Profiles.Select(p => p.BattMsgConfig));
        _findSummaryProfile.HomeMsgConfig = NotifyConfig.Combine(_profiles.CurrentValue.Profiles.Select(p => p.HomeMsgConfig));
        _findSummaryProfile.AtRiskDisconnectionConfig = NotifyConfig.Combine(_profiles.CurrentValue.Profiles.Select(p => p.AtRiskDisconnectionConfig));
        _findSummaryProfile.LostDisconnectionConfig = NotifyConfig.Combine(_profiles.CurrentValue.Profiles.Select(p => p.LostDisconnectionConfig));
    }
    /// <summary>
    /// The shortest delay across profiles is used, so for example profiles with 30 and 45 minutes
    /// at risk give 30. With no profiles the previous values are left unchanged.
    /// </summary>
    private void CalculateOutOfContact()
    {
        var profiles = _profiles.CurrentValue.Profiles;
        if (profiles.Length != 0)
        {
            _findSummaryProfile.AtRiskOutOfContact = profiles.Min(p => p.AtRiskOutOfContact);
            _findSummaryProfile.LostOutOfContact = profiles.Min(p => p.LostOutOfContact);
        }

    }
    private void SetHomeLocation(double[][][][]? geoLocation)
    {
        _findSummaryProfile.HomeLocation = geoLocation;
    }
    private async Task EvaluateFeed(FindFeedEvaluationReason reason)
    {
        if (_profiles.CurrentValue.Profiles.Length == 0)
            return;

        // Priority is null when nothing warrants a send, and then no feed goes out.
        PriorityZone? priority = await DeterminePriority(reason);

        if (priority == null)
        {
            _logger.LogDebug("No need to send FindFeed message");
            return;
        }

        await SendFindFeed(priority.Value);
    }
    private async Task<PriorityZone?> DeterminePriority(FindFeedEvaluationReason reason)
    {
        // This is computed even when the at-risk state already decides the result. Example: with
        // SendTimeGap 60 and the last send 61 minutes ago, a device not at risk gets NORMAL.
        bool sendTimedOut = await GetLastSendGap() > _findSummaryProfile.SendTimeGap;
        bool atRisk = _locationAtRisk || _batteryAtRisk;
        bool bssidChanged = reason.HasFlag(FindFeedEvaluationReason.BssidChange);
        if (atRisk)
            return PriorityZone.CRITICAL;
        else if (sendTimedOut || bssidChanged)
            return PriorityZone.NORMAL;
        // default of PriorityZone? is null, meaning no send.
        return default;
    }
    private async Task<int> GetLastSendGap()
    {
        var lastSentAt = await _keyValueStore.Get<DateTimeOffset>("last_find_feed_send_time");
        // With no stored send time the gap is reported as SendTimeGap + 1, so it always counts as
        // timed out. Minutes are truncated, so 59.9 minutes reads as 59.
        return lastSentAt is null
            ? _findSummaryProfile.SendTimeGap + 1
            : (int)(DateTimeOffset.UtcNow - lastSentAt.Value).TotalMinutes;
    }
    private bool IsBatteryLow(int batLvl)
    {
        // Strictly below the threshold: with a threshold of 10, level 10 is not low and 9 is.
        return batLvl < _findSummaryProfile.BatteryLevelLow;
    }
    /// <summary>
    /// EvaluateFeed uses the default "notify" mode, while request-driven sends pass "resp".
    /// </summary>
    private async Task SendFindFeed(PriorityZone priority, string mode = "notify")
    {
        await _sender.Send(new FindFeedResponse(_findSummaryProfile, priority, mode));
    }
    private bool? IsHome(Coordinate coordinate)
    {
        // The result may be null. The callers treat null as not away from home.
        return HomeLocator.IsHome(_findSummaryProfile.HomeLocation, coordinate);
    }
    private async Task SetTrackMode(string trackMode)
    {
        // LSTrack stops location events. Every other mode resubscribes them, so location-driven
        // evaluation runs only outside LSTrack.
        if (trackMode == "LSTrack")
        {
            _findSummaryProfile.Track = "LSTrack";
            if (_cache.IsFindLocationSubscribed)
            {
                _locationApi.EmitEvent -= OnNewLocation;
                _cache.SetFindLocationSubscribtion(false);
            }
        }
        else
        {
            _findSummaryProfile.Track = await IsGpsActive() ? "DevTrack" : "LiteTrack";
            if (!_cache.IsFindLocationSubscribed)
            {
                _locationApi.EmitEvent += OnNewLocation;
                _cache.SetFindLocationSubscribtion(true);
            }
        }
    }

    private async Task<bool> IsGpsActive()
    {
        // An empty sequence yields null, so GPS counts as active only when the first fetched value
        // is not null.
        return await _api.Fetch().FirstOrDefaultAsync() != null;
    }
    private async Task NotifyLowBatteryIfNeeded(int batteryLevel)
    {
        // The notifier receives the level and the low flag on every call and decides itself
        // whether to notify.
        await _notifier.BatteryLow(batteryLevel: batteryLevel, isLow: IsBatteryLow(batteryLevel), config: _findSummaryProfile.BatteryMsgConfig);
    }
    private async Task NotifyOutOfHomeIfNeeded()
    {
        if (_findSummaryProfile.CheckHomeLocation)
            await _notifier.OutOfHome(isHome: IsHome(_cache.GetLatestLocation()), config: _findSummaryProfile.HomeMsgConfig);
    }
    private bool BatteryStateChanged(int batteryLevel)
    {
        // Leaving the at-risk state also resets the battery notification, so a later drop below
        // the threshold can notify again.
        if (_batteryAtRisk && !IsBatteryLow(batteryLevel))
        {
            _batteryAtRisk = false;
            _notifier.ResetBatteryNotification();
            return true;
        }
        if (!_batteryAtRisk && IsBatteryLow(batteryLevel))
        {
            _batteryAtRisk = true;
            return true;
        }
        return false;
    }
    private bool HomeStateChanged(Coordinate location)
    {
        // Uses != false, so an unknown home result (null) clears the risk. Only a definite false
        // sets it.
        if (_locationAtRisk && IsHome(location) != false)
        {
            _locationAtRisk = false;
            _notifier.ResetHomeNotification();
            return true;
        }
        if (!_locationAtRisk && IsHome(location) == false)
        {
            _locationAtRisk = true;
            return true;
        }
        return false;
    }
    private bool BssidStateChanged(NetworkInfo networkInfo)
    {
        if (networkInfo.Type != NetworkType.Wifi)
            return false;
        // Only an active Wi-Fi event whose name differs from the cached one counts. Disconnects
        // and other network types never trigger.
        if (networkInfo.EventType == NetworkChangeEventType.Active && networkInfo.Name != _cache.GetLatestKnownBssid())
            return true;
        return false;
    }
    private bool HasSignificantLocationChange(Coordinate location)
    {
        var sendLocation = _cache.GetSendLocation();
        // Without a cached send location there is nothing to compare with, so no change is
        // reported.
        if (sendLocation is null || location is null)
            return false;
        // The distance is compared against LocationSc as-is: a move equal to LocationSc already
        // counts as significant.
        return location.DistanceTo(sendLocation) >= _findSummaryProfile.LocationSc;
    }
}
