/*
 * Waits for a device to report a check-in at or after a reference time by polling the device
 * provider under layered Polly policies. WatchDevice resolves the reference time and caps the
 * timeout. It then runs WaitForDeviceCheckin inside a timeout, a three-retry policy for failures,
 * and an endless backoff retry for polls that have not yet seen a check-in. WrapMessage packages
 * each outcome as an update operation, which is optionally published, and only the inner
 * DeviceCheckinResult is returned.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Dratavo.Utilities;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.RestApi.Models;
using Dratavo.DorriRo.Framework.Security.Extensions;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Polly;
using Polly.Retry;
using Polly.Timeout;
using Log = log4net;
using System.Security.Claims;
using Unity;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers
{
  public class DeviceWatcherProvider : IDeviceWatcherProvider
  {
    private static readonly Log.ILog Log = log4net.LogManager.GetLogger(typeof(DeviceWatcherProvider));
    private IMessenger Messenger { get; }
    private IDeviceProvider DeviceProvider { get; }
    private ICheckInStartTimeProvider CheckInStartTimeProvider { get; }
    private ClaimsIdentity ClaimsIdentity { get; }
    public DeviceWatcherConfiguration DeviceWatcherConfiguration { get; }

    public DeviceWatcherProvider(IMessenger messenger, IDeviceProvider deviceProvider, ClaimsIdentity claimsIdentity, DeviceWatcherConfiguration deviceWatcherConfiguration, ICheckInStartTimeProvider checkInStartTimeProvider)
    {
      DeviceProvider = deviceProvider;

      Messenger = messenger;
      ClaimsIdentity = claimsIdentity;
      DeviceWatcherConfiguration = deviceWatcherConfiguration;
      CheckInStartTimeProvider = checkInStartTimeProvider;
    }


    /// <summary>
    /// Waits for the device to checkin.
    /// </summary>
    /// <param name="deviceId">The device identifier.</param>
    /// <param name="lastCheckInDateTime">The datetime to start checking for new checkin going from now to this value must be less or equal to <see cref="DeviceWatcherConfiguration.MaximumCheckInTimeout"/> in milliseconds Last seen to compare with, if undefined use latest value at API call from database.</param>
    /// <param name="connectionIds">List of services to search for the given device in, if null will check all services.</param>
    /// <param name="timeoutInMilliseconds">User defined timeout, otherwise <see cref="DeviceWatcherConfiguration.MaximumCheckInTimeout"/> or less than this value Max wait time in milliseconds.</param>
    /// <param name="assumeRoleTokenId">Token for Assumed Role Session.</param>
    /// <returns>A result of change of status within this wait from running to device checkin</returns>
    public async Task<DeviceCheckinResult> WatchDevice(string deviceId, DateTime? lastCheckInDateTime, IEnumerable<string> connectionIds, int? timeoutInMilliseconds, string assumeRoleTokenId)
    {
      // With no caller-supplied time, CheckInStartTimeProvider gives the compare time; this call
      // is outside the try, so its exceptions reach the caller instead of becoming an Error
      // result.
      DateTime compareTime = lastCheckInDateTime ?? await CheckInStartTimeProvider.GetCheckInCompareTime(deviceId, assumeRoleTokenId);
      var isToken=!assumeRoleTokenId.IsNullOrEmpty();
      var response = WrapMessage(new DeviceCheckinResult { DeviceId = deviceId, LastCheckinTime = DateTime.MinValue, Result = DeviceCheckinResultType.Error },isToken);

      // This one-second pause runs before the policies start, so it adds to the total wait on top
      // of the timeout.
      await Task.Delay(TimeSpan.FromSeconds(1));
      // A caller's timeout can only shorten the configured maximum: with a maximum of 60000, a
      // request of 120000 or null gives 60000, and 5000 gives 5000.
      var timeout = Math.Min(timeoutInMilliseconds ?? DeviceWatcherConfiguration.MaximumCheckInTimeout, DeviceWatcherConfiguration.MaximumCheckInTimeout);
      try
      {
        // WrapAsync nests left to right: the timeout encloses all, the three-retry policy wraps
        // the endless retry, which wraps each poll. Not-yet-checked-in polls are absorbed
        // innermost, so only other exceptions reach the three-retry policy, and each such retry
        // restarts the backoff.
        await Policy.WrapAsync(GetTimeoutPolicy(timeout), GetOnFailedAttemptRetryPolicy(), GetForeverRetryPolicy()).ExecuteAsync(async () =>
        {
          var deviceCheckinResponse = await WaitForDeviceCheckin(deviceId, compareTime, connectionIds, assumeRoleTokenId);

          if (deviceCheckinResponse.Successful && deviceCheckinResponse.Message != null)
          {
            response = deviceCheckinResponse.Message;
            return Task.CompletedTask;
          }
          // Throwing signals the endless policy to poll again; returning normally ends all
          // retrying.
          throw new CheckinNotCompletedException();
        });
      }
      catch (TimeoutRejectedException)
      {
        // With an endless inner retry, the overall timeout is how a device that never checks in
        // ends up here.
        response = WrapMessage(new DeviceCheckinResult { DeviceId = deviceId, LastCheckinTime = DateTime.MinValue, Result = DeviceCheckinResultType.Unresponsive },isToken);
      }
      catch (Exception)
      {
        // Reached when some other exception has failed four attempts, one plus three retries.
        response = WrapMessage(new DeviceCheckinResult { DeviceId = deviceId, LastCheckinTime = DateTime.MinValue, Result = DeviceCheckinResultType.Error },isToken);
      }

      if (FeatureToggles.IsEnabled("EnableAspNetCore_SignalRService"))
      {
        await Messenger.PublishAsync("Device.Checkin.Completed", response);
      }
      return response.NewValue;
    }

    /// <summary>
    /// Delays grow as two to the power of the retry count: 2, 4, 8, 16 seconds. With a 20000 ms
    /// timeout and instant polls, polls run near 0, 2, 6 and 14 seconds, and the timeout fires
    /// during the 16-second wait.
    /// </summary>
    private static AsyncRetryPolicy GetForeverRetryPolicy()
    {
      return Policy
        .Handle<CheckinNotCompletedException>()
        .WaitAndRetryForeverAsync(
          retryAttempt => TimeSpan.FromSeconds(Math.Pow(2, retryAttempt)),
          async (exception, retryCount, context) =>
          {
            Log.InfoFormat(CultureInfo.InvariantCulture, "DeviceWatcherProvider Checkin not completed retry {0}", retryCount);
            await Task.FromResult(0);
          });
    }

    private static AsyncRetryPolicy GetOnFailedAttemptRetryPolicy()
    {
      return Policy
        .Handle<Exception>()
        .RetryAsync(3, (exception, retryCount) =>
        {
          Log.ErrorFormat(CultureInfo.InvariantCulture, "DeviceWatcherProvider Request failed with Exception {0}. Will retry (attempt {1})", exception, retryCount);
        });
    }

    /// <summary>
    /// The pessimistic strategy lets the caller stop waiting at the deadline even if the running
    /// poll ignores cancellation.
    /// </summary>
    private static AsyncTimeoutPolicy GetTimeoutPolicy(int timeout)
    {
      return Policy
        .TimeoutAsync(TimeSpan.FromMilliseconds(timeout), TimeoutStrategy.Pessimistic);
    }

    private async Task<DeviceCheckinResponse> WaitForDeviceCheckin(string deviceId, DateTime compareTime, IEnumerable<string> connectionIds, string assumeRoleTokenId)
    {
      compareTime = compareTime.Truncate(TimeSpan.FromSeconds(1));
      var response = new DeviceCheckinResponse { Successful = false };
      var deviceModel = await DeviceProvider.GetDeviceAsync(deviceId, connectionIds, true, assumeRoleTokenId);
      var isToken=!assumeRoleTokenId.IsNullOrEmpty();
      // A null device or an unparseable LastCheckInTime leaves Successful false. Parsing uses the
      // current culture with no style flags, so a value without an offset is converted to UTC as
      // local time before the at-or-after comparison.
      if (deviceModel != null && DateTime.TryParse(deviceModel.LastCheckInTime, CultureInfo.CurrentCulture, DateTimeStyles.None, out DateTime lastCheckinTime) &&
          lastCheckinTime.ToUniversalTime() >= compareTime)
      {
        response.Successful = true;
        response.Message = WrapMessage(new DeviceCheckinResult { DeviceId = deviceId, LastCheckinTime = lastCheckinTime.ToUniversalTime(), Result = DeviceCheckinResultType.CheckedIn },isToken);
      }

      return response;
    }

    /// <summary>
    /// The flag only selects which GetUserInfoPublicId call supplies UserId; callers pass true when
    /// an assumed-role token is present.
    /// </summary>
    private OperationMessageContent<DeviceCheckinResult> WrapMessage(DeviceCheckinResult result, bool wrapMessage)
    {
      return new OperationMessageContent<DeviceCheckinResult>()
      {
        Operation = ResourceOperation.Update,
        UserId = wrapMessage?ClaimsIdentity.GetUserInfoPublicId(false):ClaimsIdentity.GetUserInfoPublicId(),
        ElementId = result.DeviceId,
        ElementType = "DeviceWatcher",
        ElementAttribute = "LastCheckInTime",
        NewValue = result,
        OperationDate = DateTime.UtcNow
      };
    }

    /// <summary>
    /// Message is set only when Successful is true.
    /// </summary>
    private sealed class DeviceCheckinResponse
    {
      public OperationMessageContent<DeviceCheckinResult> Message { get; set; }
      public bool Successful { get; set; }
    }
  }
} 
