/*
 * Turns collected data into one server upload, with one cook running at a time. InitiateCook holds
 * the shared cook lock while the period is derived from the stored last cook time. It then
 * validates connection, agent and device id, and checks that enough collected data exists. Cook
 * splits the period into hour buckets, runs every cooker in order on each bucket into one shared
 * result, and sends it as an IamCooked request. UpdateCookState records the outcome in the
 * key-value store, and that store sets where the next period starts.
 */
using Application.Abstractions;
using Application.Core.Comm;
using Application.Core.MobiControl;
using Application.Core.Options.ServerConfigs;
using Application.Core.PridaraBus;
using Application.Features.OI.Collection.Abstractions;
using Application.Features.OI.Cook.Cookers.DataUsed;
using Application.Features.OI.Cook.Cookers.DeviceData;
using Application.Features.OI.Cook.Cookers.Location;
using Application.Features.OI.Cook.Cookers.SmartBattery;
using Application.Features.OI.Cook.Cookers.Wifi;
using Domain.Errors;
using Domain.Extensions;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Application.Features.OI.Cook.Services
{
  public sealed class CookerService
  {
    private readonly ISender _sender;
    private readonly IServiceProvider _sp;
    private readonly ILogger<CookerService> _logger;

    private readonly IKeyValueStore _keyValueStore;

    private readonly IOptionsMonitor<ProfOiConfig> _profileOptions;

    private readonly IOptionsMonitor<CookConfig> _cookOptions;

    private readonly ICommManagerService _comm;

    private readonly GlobalLocks _locks;


    //Lower ranked cookers can depend on higher ranked cookers
    private readonly string[] _cookers = ["DeviceDataCooker", "LocationCooker", "AppDataUsageCooker", "SmartBatteryCooker", "WifiCooker"];

    //Cook in hour buckets
    private readonly TimeSpan _cookBucketSize = TimeSpan.FromHours(1);


    public CookerService(IServiceProvider sp, ILogger<CookerService> logger, IKeyValueStore keyValueStore,
      IOptionsMonitor<ProfOiConfig> profileOptions, IOptionsMonitor<CookConfig> cookOptions,
      ISender sender, ICommManagerService comm, GlobalLocks locks
    )
    {
      _sp = sp;
      _logger = logger;
      _keyValueStore = keyValueStore;
      _profileOptions = profileOptions;
      _cookOptions = cookOptions;
      _sender = sender;
      _comm = comm;
      _locks = locks;
    }

    public async Task InitiateCook(bool manual)
    {
      await _locks.Cook.WaitAsync(); //only one cook at a time
      try
      {
        // Releasing in finally keeps a cook that throws from holding the lock and blocking every
        // later cook.
        await _InitiateCook(manual);
      }
      finally
      {
        _locks.Cook.Release();
      }
    }

    /// <summary>
    /// The end is the second value LeftPeriod returns for now, using one hour for a manual cook and
    /// CookerPeriod minutes otherwise. The start is the stored last cook time. With no stored time,
    /// the start is one CookerPeriod before the end, even for a manual cook.
    /// </summary>
    private async Task<TimePeriod> GetCookSpan(bool manual)
    {
      var cookOptions = _cookOptions.CurrentValue;

      var lastCookTime = await _keyValueStore.Get<DateTimeOffset>("last_cook_time");
      var rightNow = DateTimeOffset.Now;

      var cookSpan = TimeSpan.FromMinutes(cookOptions.CookerPeriod);

      //check to see if we are in a period. If so, defer cooking until the period ends
      var manualCookSpan = TimeSpan.FromHours(1);
      var (_, nextNow) =
        rightNow.LeftPeriod(manual ? manualCookSpan : cookSpan);


      var defaultLastCook = nextNow.Subtract(cookSpan);

      // last_cook_time is only written after a successful or empty cook. After a failed cook the
      // start stays the same, so the next period covers the missed time again.
      var startCookTime = lastCookTime ?? defaultLastCook;
      return new TimePeriod { StartTime = startCookTime, EndTime = nextNow };
    }


    private async Task _InitiateCook(bool manual)
    {
      var period = await GetCookSpan(manual);
      _logger.LogDebug("Allocated cook period: {Span}", period);
      var error = await ValidateCook(period);
      if (error is not null)
      {
        _logger.LogError("Cannot cook, validation failed: {Error}", error.Message);
        await _keyValueStore.Set("cook_status", error.Message);
        return;
      }

      // With no stored flag the cook counts as the first one. Cook stores false after its first
      // bucket.
      var isFirstCook = await _keyValueStore.Get<bool>("is_first_cook") ?? true;

      // SendUnlistedApps is true when more than UnlistedPeriodHours have passed since unlisted
      // apps were last sent. If they were never sent, the Unix epoch is used, which makes it true.
      var globalContext = new CookContext
      {
        IsFirstCook = isFirstCook,
        Period = period,
        Profile = _profileOptions.CurrentValue.Composite,
        SendUnlistedApps = DateTimeOffset.Now - (await _keyValueStore.Get<DateTimeOffset>("unlisted_apps_last_sent") ?? DateTimeOffset.UnixEpoch)
          > TimeSpan.FromHours(_cookOptions.CurrentValue.UnlistedPeriodHours)
      };

      // A start at or after the end leaves nothing to cook, so the method returns without changing
      // any stored state.
      if (period.StartTime >= period.EndTime)
      {
        _logger.LogWarning("Invalid period, won't cook!");
        return;
      }

      //there is no point in cooking if the next bucket is not fulfilled
      var bucketLength = TimeSpan.FromMinutes(_profileOptions.CurrentValue.Composite.CollectionConfigs.CollectorPeriod);
      // The start must lie at least one bucket plus one collector period in the past. For example,
      // a 10:00 start with a 15 minute collector period cannot cook before 11:15.
      var minNextSpan = period.StartTime.Add(_cookBucketSize).Add(bucketLength);
      if (minNextSpan > DateTimeOffset.Now)
      {
        _logger.LogWarning("No data available to cook, wait until {TimeSpan}", minNextSpan);
        return;
      }

      _logger.LogInformation("Using cooking conext: {@Context}", globalContext);
      await Cook(globalContext);
    }

    /// <summary>
    /// Returns the first failed check, in order: connection, authentication, agent status, device
    /// id, then last cook time. Null means the cook may go ahead. On failure the caller stores the
    /// error message as the cook status.
    /// </summary>
    private async Task<CookValidationFailedError?> ValidateCook(TimePeriod period)
    {
      var comm = _comm;
      if (!comm.IsConnected)
      {
        return new CommNotConnectedError();
      }

      if (!comm.IsAuthenticated)
      {
        return new CommNotAuthenticatedError();
      }

      if (comm.AgentStatus < AgentStatusKind.COMPATIBLE)
      {
        return new IncompatibleAgentError();
      }

      var mcConfig = await _sender.Send(new GetMobiControlConfigQuery());

      if (string.IsNullOrEmpty(mcConfig.DeviceId))
      {
        return new DeviceIdUnavailableError();
      }

      var lastCook = await _keyValueStore.Get<DateTimeOffset>("last_cook_time") ?? DateTimeOffset.UnixEpoch;

      // An end equal to the last cook time means that cook already reached this end. With no
      // stored time, the Unix epoch is compared instead.
      if (period.EndTime == lastCook) //no data since the last cook
      {
        return new NoDataAvailableError();
      }

      return null;
    }


    private async Task Cook(CookContext globalContext)
    {
      // duration is computed once, before either shrink. A window over 14 days is first moved to
      // its last 14 days and then also cut to 3 days from that new start. For example, day 0 to
      // day 20 becomes day 6 to day 9.
      var duration = globalContext.Period.EndTime - globalContext.Period.StartTime;
      if (duration > TimeSpan.FromDays(14))
      {
        _logger.LogWarning("Cook window has a duration of {Duration} hour(s), which is too large, will be shrunk!", duration.TotalHours);
        globalContext.Period.StartTime = globalContext.Period.EndTime - TimeSpan.FromDays(14);
        _logger.LogWarning("Cook window shrunk down to {Period}", globalContext.Period);
      }

      if (duration > TimeSpan.FromDays(3))
      {
        _logger.LogWarning("Cook window should not exceed {X} days, shrinking", 3);
        globalContext.Period.EndTime = (globalContext.Period.StartTime + TimeSpan.FromDays(3));
        _logger.LogWarning("Cook window shrunk down to {Period}", globalContext.Period);
      }

      _logger.LogInformation("Finalized cook window: {Period}", globalContext.Period);
      // This one scope serves every bucket and cooker, and UpdateCookState also resolves the
      // cookers from it.
      using var scope = _sp.CreateScope();

      var timePeriods = globalContext.Period.Split(_cookBucketSize, fullPeriodsOnly: false);

      // All buckets and cookers add to this single result, which is then sent as one message.
      var result = new CookResult();
      var firstCook = globalContext.IsFirstCook;
      foreach (var period in timePeriods)
      {
        _logger.LogInformation("Executing cookers for sub interval: {Period}", period);
        var localContext = new CookContext
        {
          Period = period, IsFirstCook = firstCook,
          Profile = globalContext.Profile, SendUnlistedApps = globalContext.SendUnlistedApps
        };
        foreach (var name in _cookers)
        {
          _logger.LogDebug("Executing cooker: {cooker}", name);

          var cooker = GetCooker(name, scope);
          await cooker.Cook(localContext, result);
        }

        // Only the first bucket of the first cook sees IsFirstCook as true. The flag is stored as
        // false right away, so it stays cleared even if a later step fails.
        if (firstCook)
        {
          firstCook = false;
          await _keyValueStore.Set("is_first_cook", false);
        }
      }

      // An empty result is never sent. Status 4 still advances last_cook_time, so the same span is
      // not cooked again.
      if (result.IsEmpty())
      {
        await UpdateCookState(status: 4, length: 0, globalContext, scope);
        return;
      }

      //Send to server
      var iamCooked = new IamCooked(Result: result, Context: globalContext);

      var sentMessage = await _sender.Send(iamCooked);

      // A null reply from the handler becomes status 0 and falls to the unsuccessful branch.
      await UpdateCookState(sentMessage?.Status ?? 0, sentMessage?.Length ?? 0, globalContext, scope);
    }


    /// <summary>
    /// Status 2 is the success path and 4 the empty path; any other value counts as a failure.
    /// Every path ends by sending the ping command.
    /// </summary>
    private async Task UpdateCookState(int status, int length, CookContext globalContext, IServiceScope scope)
    {
      switch (status)
      {
        case 2:
          _logger.LogInformation("Cook successfully received in server");
          _logger.LogDebug("Puring data before {Period}", globalContext.RetentionPeriod);
          foreach (var name in _cookers)
          {
            var cooker = GetCooker(name, scope);
            await cooker.OnCookSuccess(globalContext);
          }

          await _keyValueStore.Set("last_cook_size", length);
          await _keyValueStore.Set("cook_status", "Successful");
          // The stored end becomes the start of the next cook period. This is the possibly shrunk
          // end, so time cut off by the 3-day limit is cooked next time.
          await _keyValueStore.Set("last_cook_time", globalContext.Period.EndTime);
          await _keyValueStore.Set("last_upload_time", DateTimeOffset.Now);

          if (globalContext.SendUnlistedApps)
          {
            await _keyValueStore.Set("unlisted_apps_last_sent", globalContext.Period.EndTime);
          }

          break;

        case 4:
          _logger.LogInformation("Empty cook result, will not send to server");
          await _keyValueStore.Set("last_cook_size", 0);
          await _keyValueStore.Set("cook_status", "Not enough data to cook");
          await _keyValueStore.Set("last_cook_time", globalContext.Period.EndTime);
          break;

        default:
          _logger.LogInformation("Cook unsuccessful");
          // last_cook_time is left unchanged, so the next cook starts from the same point. A
          // check-in command is then sent.
          await _keyValueStore.Set("cook_status", "Unsuccessful");

          await _sender.Send(new CheckInCommand());
          break;
      }

      await _sender.Send(new PingPridaraUiCommand());
    }

    /// <summary>
    /// Maps a name from _cookers to its service in the given scope. A name with no matching case
    /// throws, so each name added to the list needs a case here.
    /// </summary>
    private static ICooker GetCooker(string cooker, IServiceScope scope)
    {
      return cooker switch
      {
        "DeviceDataCooker" => scope.ServiceProvider.GetRequiredService<DeviceDataCooker>(),
        "LocationCooker" => scope.ServiceProvider.GetRequiredService<LocationCooker>(),
        "AppDataUsageCooker" => scope.ServiceProvider.GetRequiredService<AppDataUsageCooker>(),
        "SmartBatteryCooker" => scope.ServiceProvider.GetRequiredService<SmartBatteryCooker>(),
        "WifiCooker" => scope.ServiceProvider.GetRequiredService<WifiCooker>(),
        _ => throw new Exception($"Cooker of type {cooker} not implemented.")
      };
    }

    /// <summary>
    /// Returns the same array the cook loop iterates, not a copy.
    /// </summary>
    public string[] GetActiveCookers()
    {
      return _cookers;
    }
  }
}
