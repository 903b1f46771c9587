/*
 * Turns indoor floor-change notifications into FindFeed dispatch requests, sent through the
 * dispatcher registered under the "FindFeed" key.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ida.Server.Services.FindDevice;

internal class FindDeviceIndoorService : IFindDeviceIndoorService
{
    private readonly IFindDeviceMessageDispatcher messageDispatcher;

    private readonly ILogger<FindDeviceIndoorService> logger;

    public FindDeviceIndoorService([FromKeyedServices("FindFeed")] IFindDeviceMessageDispatcher messageDispatcher,
                                    ILogger<FindDeviceIndoorService> logger)
    {
        this.messageDispatcher = messageDispatcher;
        this.logger = logger;
    }

    public Task DeviceFloorChanged(IReadOnlyList<string> deviceIds, Guid enteredFloorId)
    {
        // The guard skips joining the device ids into a string when debug logging is off.
        if (logger.IsEnabled(LogLevel.Debug))
        {
            logger.LogDebug("Devices [{DeviceIds}] entered floor {FloorId}", string.Join(',', deviceIds), enteredFloorId);
        }

        // Any real floor id marks the devices as tracked; Guid.Empty gives IsTracked false.
        var deviceDispatchDetails = new DeviceDispatchFindFeedRequest(enteredFloorId != Guid.Empty) { DeviceIds = deviceIds };
        // The dispatcher's task is returned without awaiting, so its failures surface to the
        // caller.
        return messageDispatcher.DispatchMessage(deviceDispatchDetails);
    }
}
