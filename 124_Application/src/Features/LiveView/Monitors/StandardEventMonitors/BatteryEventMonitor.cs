using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.OI;
using Domain.Entities;
using Domain.ValueObjects;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView.Monitors.StandardEventMonitors;

/// <summary>
/// Raises a battery-drain event when the total drop over the last hour reaches the configured
/// threshold, at most once per hour.
/// </summary>
public sealed class BatteryEventMonitor
    : IEventMonitor<BatteryInfo>
{
    private readonly ILiveViewDataStore _dataStore;
    private readonly IGenericRepository<BatteryEntity> _batteryRepository;
    private readonly IOptionsMonitor<LiveViewConfig> _liveViewOptions;
    
    private bool _isSubscribed;
    private readonly SemaphoreSlim _semaphore = new(1, 1);
    /// <summary>
    /// Starts two hours back so the first qualifying drain is not held back by the one-hour rate
    /// limit.
    /// </summary>
    private DateTimeOffset _lastEvent = DateTimeOffset.Now.Subtract(TimeSpan.FromHours(2));

    public BatteryEventMonitor(
        ILiveViewDataStore dataStore,
        IGenericRepository<BatteryEntity> batteryRepository,
        IOptionsMonitor<LiveViewConfig> liveViewOptions)
    {
        _dataStore = dataStore;
        _batteryRepository = batteryRepository;
        _liveViewOptions = liveViewOptions;
    }

    public void Subscribe(CancellationToken token)
    {
        _isSubscribed = true;
    }

    /// <summary>
    /// async void, so any exception escaping here cannot be observed by the caller.
    /// </summary>
    public async void OnEvent(BatteryInfo info)
    {
        if (_isSubscribed == false)
        {
            return;
        }
        
        try
        {
            // Serialises event handling so two events cannot both pass the rate-limit check before
            // either updates _lastEvent.
            _semaphore.Wait();
            await UnsafeOnEvent();
        }
        catch (Exception)
        {
            // A failed query skips this event; the next event tries again.
        }
        finally
        {
            _semaphore.Release();
        }
    }

    private async Task UnsafeOnEvent()
    {
        var now = DateTimeOffset.Now;
        var period = new OI.Cook.TimePeriod
        {
            StartTime = now.Subtract(TimeSpan.FromHours(1)),
            EndTime = now
        };

        List<BatteryEntity> batteryLogs = await _batteryRepository.GetByPeriod(period);
        // At least two samples are needed to measure a drop.
        if (batteryLogs.Count < 2)
        {
            return;
        }
        
        int batteryDropCount = 0;
        int previous = batteryLogs[0].Level;
        for (int i = 1; i < batteryLogs.Count; i++)
        {
            int battery = batteryLogs[i].Level;
            // Only decreases are summed; charging steps are skipped. Levels 80, 75, 78, 70 give 5
            // + 8 = 13.
            if(previous - battery >= 0)
            {
                batteryDropCount += previous - battery;
            }
            previous = battery;
        }

        int threshold = _liveViewOptions.CurrentValue.Attributes.BatteryDrop;
        if (batteryDropCount < threshold)
        {
            return;
        }
        
        if (DateTimeOffset.Now.Subtract(_lastEvent) < TimeSpan.FromHours(1))
        {
            return;
        }
        _lastEvent = DateTimeOffset.Now;

        var topic = new TopicIdentifier {
            Kind = StandardMonitorKind.BatteryEvent
        };
        // The payload is "drop,1", for example "13,1", where 1 is the one-hour window.
        var result = new LiveViewResult($"{batteryDropCount},1");
        _dataStore.PushResult(topic, result);
    }

    public void UnSubscribe(CancellationToken token)
    {
        _isSubscribed = false;
    }
}
