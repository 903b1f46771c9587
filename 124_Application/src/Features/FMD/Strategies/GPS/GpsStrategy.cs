/*
 * A finding strategy that reports positions as location FinderData through OnFeedLive. Start only
 * records the track mode, and FindDevice acts on it. In LSTrack it starts a 5 s repeating timer
 * that sends FindHuntLocationRefreshRequest through MediatR. In DevTrack it first feeds one
 * fetched location, then subscribes to pushed location events and starts a 60 s refresh timer. Any
 * other mode does nothing. Stop disposes the timer and removes the event handler.
 */
using System.Timers;

using Application.Abstractions;
using Application.Common;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.AbstractionLayer.Models;
using Application.Features.FMD.FindMessages.MessageHandlers.RequestHandlers;

using Domain.ValueObjects;

using MediatR;

using Microsoft.Extensions.Logging;

using Timer = System.Timers.Timer;

namespace Application.Features.FMD.Strategies.GPS;

public class GpsStrategy : FindingStrategy
{
    private readonly IEventApi<LocationInfo> _eventApi;
    private readonly ILogger<GpsStrategy> _logger;
    private readonly IExternalApi<LocationInfo> _api;
    private Timer _locationUpdateTimer;
    private readonly ISender _sender;
    /// <summary>
    /// Stays empty until Start runs, so calling FindDevice before Start falls to the default branch
    /// and does nothing.
    /// </summary>
    private string _trackMode = string.Empty;

    public GpsStrategy(IEventApi<LocationInfo> eventApi, IExternalApi<LocationInfo> api,
        ILogger<GpsStrategy> logger, ISender sender)
    {
        _eventApi = eventApi;
        _api = api;
        _logger = logger;
        _sender = sender;
    }

    public override async Task Start(string trackMode, CancellationToken token)
    {
        _trackMode = trackMode;
        _logger.LogDebug("Starting Gps strategy");
    }

    private void OnNewLocation(object sender, EventDataArgs<LocationInfo> e)
    {
        FeedLiveData(e.Info.Coordinate);
    }

    public override async Task FindDevice(Device device)
    {
        switch (_trackMode)
        {
            case "LSTrack":
                SendLsUpdateRequest(device, durationInSeconds: 5);
                break;

            case "DevTrack":
                // Gives an immediate position before any pushed event arrives; a null fetch result
                // is not fed.
                var result = await GetData();
                if (result is not null)
                    FeedLiveData(result);

                // Pushed locations go through FeedLiveData like the fetched one; Stop removes this
                // handler.
                _eventApi.EmitEvent += OnNewLocation;
                SendLsUpdateRequest(device, durationInSeconds: 60);
                break;

            default:
                break;
        }

        await Task.CompletedTask;
    }

    public override async Task Stop(CancellationToken token)
    {
        _locationUpdateTimer?.Stop();
        _locationUpdateTimer?.Dispose();
        _locationUpdateTimer = null;

        _eventApi.EmitEvent -= OnNewLocation;
        _logger.LogDebug("Stopping Gps strategy");
    }

    public override void FeedLiveData(object data)
    {
        var finderData = new FinderData
        {
            Type = "location",
            Data = data
        };
        OnFeedLive(finderData);
    }


    public override async Task<Coordinate> GetData()
    {
        // Takes the first fetched item, or null when none is returned, and yields its Coordinate
        // or null.
        var result = await _api.Fetch().FirstOrDefaultAsync();
        return result?.Coordinate;
    }

    private void SendLsUpdateRequest(Device device, int durationInSeconds)
    {
        try
        {
            // The previous timer is stopped and disposed first, so only one refresh timer is left
            // running for this strategy.
            _locationUpdateTimer?.Stop();
            _locationUpdateTimer?.Dispose();

            // AutoReset keeps the timer firing every interval rather than once; 60 seconds becomes
            // 60000 ms.
            _locationUpdateTimer = new Timer(durationInSeconds * 1000) { AutoReset = true };
            _locationUpdateTimer.Elapsed += async (sender, e) =>
                                            {
                                                // The Elapsed handler is async void, so a failed
                                                // request is caught and logged here; otherwise
                                                // nothing would observe the exception.
                                                try
                                                {
                                                    await _sender.Send(new FindHuntLocationRefreshRequest(device));
                                                }
                                                catch (Exception ex)
                                                {
                                                    _logger.LogError(ex, "Location refresh request failed");
                                                }
                                            };

            _locationUpdateTimer.Start();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Failed to start location refresh timer");
        }
    }
}
