/*
 * Refreshes the ICE server configuration from the Coturn fetcher service once at startup and then
 * about once a day. Each cycle retries the fetch a configured number of times, with a pause
 * between attempts, until a non-empty server list comes back. It publishes the last outcome
 * through the static Success flag. It then sleeps until a random moment inside a configured hour
 * window on the next day, so instances do not all refresh at the same moment.
 */
namespace Dratavo.Mellerex.CallService.Host.Common.BackgroundServices;

using System;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Dratavo.Mellerex.Share.Interfaces;
using Dratavo.Mellerex.Share.Model.Configuration;

public class ICEConfigurationUpdaterBackgroundService : BackgroundService
{
    private readonly ILogger<ICEConfigurationUpdaterBackgroundService> _logger;
    private readonly ICoturnConfigurationFetcherService _coturnConfigurationFetchService;
    private IOptionsMonitor<RandomizationConfiguration> _coturnServerUpdateRandomizationConfig;
    private IOptionsMonitor<FetchCoturnInfoRetryConfiguration> _fetchCoturnInfoRetryConfig;

    /// <summary>
    /// Static, so it is shared by every instance and readable without a reference to the service;
    /// it holds the result of the most recent cycle.
    /// </summary>
    public static bool Success { get; private set; }

    public ICEConfigurationUpdaterBackgroundService(IOptionsMonitor<RandomizationConfiguration> coturnServerUpdateRandomizationConfig,
                    ILogger<ICEConfigurationUpdaterBackgroundService> logger,
                    ICoturnConfigurationFetcherService coturnConfigurationFetchService,
                    IOptionsMonitor<FetchCoturnInfoRetryConfiguration> fetchCoturnInfoRetryConfig)
    {
        _logger = logger;
        _coturnConfigurationFetchService = coturnConfigurationFetchService;
        _coturnServerUpdateRandomizationConfig = coturnServerUpdateRandomizationConfig;
        _fetchCoturnInfoRetryConfig = fetchCoturnInfoRetryConfig;
        // Starts as true, so Success reports true until the first cycle finishes.
        Success = true;
    }

    protected override async Task ExecuteAsync(CancellationToken cancellationToken)
    {
        // default value is 5
        int coturnUpdateTimeSlotEndHour = _coturnServerUpdateRandomizationConfig.CurrentValue.EndTime == 0 ?
            5 : _coturnServerUpdateRandomizationConfig.CurrentValue.EndTime;
        // The retry count and interval are read once per ExecuteAsync run, so later option changes
        // do not affect them; StartTime is re-read every cycle.
        int coturnUpdateRetryCount = _fetchCoturnInfoRetryConfig.CurrentValue.MaximumRetryCount;
        var retryIntervalMin = _fetchCoturnInfoRetryConfig.CurrentValue.RetryIntervalMin;
        var updateIntervalTimeSpan = new TimeSpan(0, retryIntervalMin, 0);

        try
        {
            while (!cancellationToken.IsCancellationRequested)
            {
                bool success = false;
                // With a MaximumRetryCount of 0 no attempt is made, and the cycle records failure.
                for (int count = 0; count < coturnUpdateRetryCount && !success; count++)
                {
                    // delay for every retry except the first one
                    if (count > 0)
                    {
                        // Sits outside the inner try, so a cancellation here reaches the outer
                        // TaskCanceledException catch and ends the loop.
                        await Task.Delay((int)updateIntervalTimeSpan.TotalMilliseconds, cancellationToken);
                    }

                    try
                    {
                        _logger.LogInformation($"Attempt #{count + 1} to update Coturn Config");
                        var list = await _coturnConfigurationFetchService.FetchIceServersConfigurationFromDratavoServiceLock(true);
                        // A null list makes the lifted comparison false, so null and empty results
                        // both count as failure and lead to another attempt.
                        success = list?.Count > 0;
                    }
                    catch (Exception ex)
                    {
                        _logger.LogError($"The retry attempt to update Coturn failed with exception: {ex}");
                    }
                }

                Success = success;

                int delayMs = CalculateMillisecondsTillTomorrow(
                    _coturnServerUpdateRandomizationConfig.CurrentValue.StartTime,
                    coturnUpdateTimeSlotEndHour);

                _logger.LogInformation($"Success = {success}. Next Coturn update will happen after {delayMs} milliseconds");

                await Task.Delay(delayMs, cancellationToken);
            }
        }
        catch (TaskCanceledException)
        {
            // Do nothing
            // Looks like that this exception is happening when service has been cancelled and it is already expected
        }
        catch (Exception e)
        {
            // Any other exception ends ExecuteAsync, so no further daily updates are scheduled.
            _logger.LogError($"Failed to update Coturn Configuration: {e}");
        }
    }

    private static int CalculateMillisecondsTillTomorrow(int startHour, int endHour)
    {
        var now = DateTime.UtcNow.ToLocalTime();
        var random = new Random();

        // Choose the random hour, minute and second for the delay
        var randomHour = random.Next(startHour, endHour);
        var randomMinute = random.Next(0, 60);
        var randomSecond = random.Next(0, 60);

        // The date comes from today and AddDays(1) moves it to tomorrow; for example, at 14:00
        // with a random time of 03:20:10, the target is 03:20:10 tomorrow, about 48,010,000 ms
        // away. The hour is drawn from startHour up to endHour - 1, so the defaults of 0 and 5
        // give hours 0 to 4.
        var tomorrowTarget = new DateTime(now.Year, now.Month, now.Day, randomHour, randomMinute, randomSecond).AddDays(1);
        // Casting to int keeps the delay within Task.Delay's millisecond overload; one day is
        // about 86,400,000 ms, well below int.MaxValue.
        int millisecondsTillTomorrow = (int)(tomorrowTarget - now).TotalMilliseconds;

        // Add random milliseconds to the total time until the next update run
        millisecondsTillTomorrow += random.Next(0, 1000);

        return millisecondsTillTomorrow;
    }
}
