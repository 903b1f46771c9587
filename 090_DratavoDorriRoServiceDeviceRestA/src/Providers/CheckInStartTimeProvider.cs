/*
 * Supplies the time a device check-in is compared against, which is the device's last recorded
 * check-in read through the device service and converted to UTC, and also exposes the current UTC
 * time.
 */
using System;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.Core;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;

namespace Dratavo.DorriRo.Service.Device.RestApi.Providers;

public class CheckInStartTimeProvider : ICheckInStartTimeProvider
{
    private IDeviceService DeviceServiceClient { get; }
    private DeviceWatcherConfiguration DeviceWatcherConfiguration { get; }
    
    public CheckInStartTimeProvider(DeviceWatcherConfiguration deviceWatcherConfiguration, IDeviceService deviceServiceClient)
    {
        DeviceServiceClient = deviceServiceClient;
        DeviceWatcherConfiguration = deviceWatcherConfiguration;
    }

    public DateTime GetUtcNow()
    {
        return DateTime.UtcNow;
    }

    public async Task<DateTime> GetCheckInCompareTime(string deviceId, string assumeRoleTokenId)
    {
        var startTime = DateTime.UtcNow;

        // A non-empty assume-role token makes the third argument of the device lookup true, and a
        // null or empty token makes it false.
        var isAssumed = !assumeRoleTokenId.IsNullOrEmpty();
        var device = await DeviceServiceClient.GetDevice(deviceId, false, isAssumed);

        // A parsed value whose kind is unspecified is treated as local time when ToUniversalTime
        // converts it.
        if (DateTime.TryParse(device.LastCheckInTime, out startTime)) startTime = startTime.ToUniversalTime();

        return startTime;
    }
}
