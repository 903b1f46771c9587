using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.DorriRo.LiveSupport.Share.Interfaces;
using Dratavo.DorriRo.LiveSupport.Share.Model.Configuration;
using Dratavo.DorriRo.LiveSupport.Share.Model.Entities.Services;

namespace Dratavo.DorriRo.LiveSupport.CallService.Host.Common.BackgroundServices;

/// <summary>
/// Background service to initialize coturn config from ice config end point during startup so that
/// call can send it through call created event.
/// </summary>
public class ICEConfigurationUpdaterBackgroundService : BackgroundService
{
    private readonly ILogger<ICEConfigurationUpdaterBackgroundService> _logger;
    private readonly ICoturnConfigurationFetcherService _coturnConfigurationFetchService;

    private IOptionsMonitor<RandomizationConfiguration> _coturnServerUpdateRandomizationConfig;
    private IOptionsMonitor<FetchCoturnInfoRetryConfiguration> _fetchCoturnInfoRetryConfig;

    /// <summary>
    /// Checks whether coturn config last update is successful.
    /// </summary>
    public static bool Success { get; private set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="ICEConfigurationUpdaterBackgroundService"/> class.
    /// </summary>
    /// <param name="coturnServerUpdateRandomizationConfig">The coturn server update randomization configuration.</param>
    /// <param name="logger">The logger.</param>
    /// <param name="coturnConfigurationFetchService">The ICE configuration fetch service.</param>
    /// <param name="fetchCoturnInfoRetryConfig">The fetch coturn info retry configuration.</param>
    public ICEConfigurationUpdaterBackgroundService(
        IOptionsMonitor<RandomizationConfiguration> coturnServerUpdateRandomizationConfig,
        ILogger<ICEConfigurationUpdaterBackgroundService> logger,
        ICoturnConfigurationFetcherService coturnConfigurationFetchService,
        IOptionsMonitor<FetchCoturnInfoRetryConfiguration> fetchCoturnInfoRetryConfig)
    {
        _logger = logger;
        _coturnConfigurationFetchService = coturnConfigurationFetchService;
        _coturnServerUpdateRandomizationConfig = coturnServerUpdateRandomizationConfig;
        _fetchCoturnInfoRetryConfig = fetchCoturnInfoRetryConfig;
        // Starts as true so readers see success until the first refresh round finishes, and since
        // the property is static it is shared by every instance.
        Success = true;
    }

    /// <summary>
    /// Executes the background service.
    /// Gets STUN and TURN server info and calculates expiry before next update call.
    /// </summary>
    /// <param name="cancellationToken">Cancellation token.</param>
    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // An end hour of 0 counts as unset and falls back to 5, so midnight cannot be chosen as
        // the window end.
        int coturnUpdateTimeSlotEndHour = _coturnServerUpdateRandomizationConfig.CurrentValue.EndTime == 0
            ? 5
            : _coturnServerUpdateRandomizationConfig.CurrentValue.EndTime;

        int coturnUpdateRetryCount = _fetchCoturnInfoRetryConfig.CurrentValue.MaximumRetryCount;
        int retryIntervalMin = _fetchCoturnInfoRetryConfig.CurrentValue.RetryIntervalMin;
        // The retry wait is whole minutes only; for example, 2 gives a 120000 ms pause between
        // attempts.
        TimeSpan updateIntervalTimeSpan = new(0, retryIntervalMin, 0);
        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                bool success = false;
                // If MaximumRetryCount is 0 or less, no fetch is tried and success stays false for
                // this round.
                for (int i = 0; i < coturnUpdateRetryCount && !success; i++)
                {
                    // There is no wait before the first attempt, only before each retry.
                    if (i > 0)
                    {
                        await Task.Delay((int)updateIntervalTimeSpan.TotalMilliseconds, cancellationToken);
                    }

                    try
                    {
                        _logger.LogInformation(
                            "Attempt #{Attempt} to update Coturn Config",
                            i + 1);

                        List<IceServerConfiguration>? iceServerInfo = await _coturnConfigurationFetchService
                            .FetchIceServersConfigurationFromDratavoServiceLock(forceUpdate: true);

                        // once the call to the Dratavo service is made without any exception but we dont get any response - success = false
                        success = iceServerInfo?.Count > 0;
                    }
                    catch (Exception ex)
                    {
                        // We want to continue in case of an exception here.
                        _logger.LogError(ex, "The retry attempt to update Coturn failed with exception");
                    }
                }

                // Set after every round, so a failed round flips it to false until a later round
                // succeeds.
                Success = success;

                // Next update should occur at a random time within the configured time slot on the next day.
                int nextCoturnInfoUpdate = GetNextCoturnConfigurationUpdateTime(
                    _coturnServerUpdateRandomizationConfig.CurrentValue.StartTime,
                    coturnUpdateTimeSlotEndHour);

                _logger.LogInformation(
                    "Success = {Success}. Next Coturn update will happen after {DelayTime} milliseconds",
                    success,
                    nextCoturnInfoUpdate);

                // If cancelled here, Task.Delay throws TaskCanceledException, which ends the loop
                // through the catch below.
                await Task.Delay(nextCoturnInfoUpdate, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            /* Expected during service shutdown */
        }
        catch (Exception ex)
        {
            // Any other exception stops the worker for good, and no later refresh is scheduled.
            _logger.LogError(ex, "Failed to update Coturn Configuration");
        }
    }

    /// <summary>
    /// Finds the next coturn update time in milliseconds.
    /// </summary>
    /// <param name="coturnUpdateTimeSlotStartHour">Time slot start hour.</param>
    /// <param name="coturnUpdateTimeSlotEndHour">Time slot end hour.</param>
    /// <returns>Next coturn update time in milliseconds.</returns>
    private static int GetNextCoturnConfigurationUpdateTime(
        int coturnUpdateTimeSlotStartHour,
        int coturnUpdateTimeSlotEndHour)
    {
        // Despite its name, this holds local time, so the window hours are local hours.
        DateTime utcNow = DateTime.UtcNow.ToLocalTime();
        Random random = new();
        // The upper bound is exclusive, so with a window of 1 to 5 the hour is 1 to 4. The start
        // must not be greater than the end, or Random.Next throws.
        int formattedHour = random.Next(coturnUpdateTimeSlotStartHour, coturnUpdateTimeSlotEndHour);
        int formattedMinute = random.Next(0, 60);
        int formattedSeconds = random.Next(0, 60);

        // Date Construction
        DateTime nextRenewalTime = new(utcNow.Year, utcNow.Month, utcNow.Day, formattedHour, formattedMinute, formattedSeconds);

        // add random time to the next day.
        return (int)(nextRenewalTime.AddDays(1) - utcNow).TotalMilliseconds + random.Next(0, 1000);
    }
}
