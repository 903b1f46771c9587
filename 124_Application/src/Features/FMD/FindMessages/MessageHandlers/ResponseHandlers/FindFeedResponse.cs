/*
 * Collects readings from every registered find monitor, merges them with the cached location and
 * the MobiControl device id, and queues a find feed message on the DDS messenger at the requested
 * priority. Monitor results are keyed by each monitor's type name and read back by fixed keys such
 * as "Wifi", "Location" and "Battery". Building and queuing the message runs under the shared
 * FindDevice lock, which also covers recording the send location and the last send time.
 */
using Application.Abstractions;
using Domain.Entities;
using Application.Core.DDS;
using Application.Core.MobiControl;
using Application.Features.FMD.Cache;
using Application.Features.FMD.Contracts.Outgoing;
using Application.Features.FMD.Helpers;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Models;
using Domain.ValueObjects;
using MediatR;
using Microsoft.Extensions.Logging;

namespace Application.Features.FMD.FindMessages.MessageHandlers.ResponseHandlers;

public record FindFeedResponse(FindSummaryProfile Profile, PriorityZone Priority, string ResponseType) : IRequest;

internal class FindFeedResponseHandler(
    ISender sender,
    GlobalLocks locks,
    IKeyValueStore keyValueStore,
    FindDdsMessenger ddsMessenger,
    IEnumerable<IFindMonitor> findMonitors,
    IGenericRepository<ConfigEntity> repository,
    ILogger<FindFeedResponse> logger,
    FindProfileCache cache) : IRequestHandler<FindFeedResponse>
{
    public async Task Handle(FindFeedResponse request, CancellationToken cancellationToken)
    {
        FindSummaryProfile profile = request.Profile;
            
        var results = new Dictionary<string, object?>();
        // Monitors run one after another. A later monitor with the same type name overwrites an
        // earlier result, and a key that no monitor supplied makes the indexers below throw
        // KeyNotFoundException.
        foreach (IFindMonitor monitor in findMonitors)
        {
            results[monitor.GetMonitorType()] = await monitor.Monitor();
        }

        FdWifiInfo wifiInfo = results["Wifi"] as FdWifiInfo ?? new FdWifiInfo();
        Coordinate? location = results["Location"] as Coordinate;
        MobiControlConfig mcConfig = await sender.Send(new GetMobiControlConfigQuery(), cancellationToken);

        // A fresh fix updates the cache. Without one, both the home check and the feed fall back
        // on whatever location the cache already holds.
        if (location != null)
        {
            if (profile.Track != "LSTrack")
            {
                request.Profile.Track = "DevTrack";
            }

            cache.SetLatestLocation(location);
        }

        // Maps the home check to 1 for true, 0 for false and 2 for any other result.
        int isHome = HomeLocator.IsHome(profile.HomeLocation, cache.GetLatestLocation())
                     switch
                     {
                         true => 1,
                         false => 0,
                         _ => 2,
                     };

        // The wait is awaited before the try block. A cancelled wait therefore never reaches the
        // finally block and never releases a lock it did not take.
        await locks.FindDevice.WaitAsync(cancellationToken);
        try
        {
            List<string> cidList =
            [
                ..(await repository.Find(x => x.Type == "profFD", cancellationToken))
                .Select(x => x.ConfigId.ToString())
            ];

            var msg = new FindFeedMsg
            {
                Mode = request.ResponseType,
                SessionId = 0,
                DeviceId = mcConfig.DeviceId,
                TrackingMode = request.Profile.Track,

                //Components
                CidList = cidList,
                Location = cache.GetLatestLocation()?.ToString(),
                IsHome = isHome,
                Mac = wifiInfo.Mac,
                Battery = results["Battery"],
                Wifi = (wifiInfo.SignalStrength, wifiInfo.Ssid, wifiInfo.Bssid, wifiInfo.InternalIp, wifiInfo.PublicIp),
                Cell = results[" Cellular"]
            };

            cache.SetSendLocation();
            await keyValueStore.Set("last_find_feed_send_time", DateTimeOffset.Now, cancellationToken);
            logger.LogInformation("PRIORITY {Priority}", request.Priority);
            logger.LogDebug("{@Feed}", msg);
            ddsMessenger.AddToDds(msg, request.Priority);
        }
        finally
        {
            locks.FindDevice.Release();
        }
    }
}
