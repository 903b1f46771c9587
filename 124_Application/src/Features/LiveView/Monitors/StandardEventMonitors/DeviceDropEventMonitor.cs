using System.Diagnostics.CodeAnalysis;
using Application.Abstractions;
using Application.Common;
using Application.Core.Options.ServerConfigs;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Domain.ValueObjects;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;

namespace Application.Features.LiveView.Monitors.StandardEventMonitors;

/// <summary>
/// Counts device drops since local midnight and pushes an event once the count exceeds the
/// configured limit.
/// </summary>
public sealed class DeviceDropEventMonitor
    : IEventMonitor<DeviceDropInfo>
{
    private readonly ILiveViewDataStore _dataStore;
    private readonly IOptionsMonitor<LiveViewConfig> _liveViewOptions;

    public DeviceDropEventMonitor(
        ILiveViewDataStore dataStore,
        IOptionsMonitor<LiveViewConfig> liveViewOptions,
        [FromKeyedServices(ModuleMonitorKind.DeviceDropEntryProd)]
        IEventApi<DeviceDropInfo> deviceDropEventApi)
    {
        _dataStore = dataStore;
        _liveViewOptions = liveViewOptions;
        _dropCounts = new Queue<DateTimeOffset>();
        _deviceDropEventApi = deviceDropEventApi;
    }
    
    private Queue<DateTimeOffset> _dropCounts;
    private readonly IEventApi<DeviceDropInfo> _deviceDropEventApi;

    public void Subscribe(CancellationToken token)
    {
        // Each Subscribe adds another handler, so it must be paired with UnSubscribe to avoid
        // counting every drop twice.
        _deviceDropEventApi.EmitEvent += DeviceDropped;
    }

    private void DeviceDropped(object? sender, EventDataArgs<DeviceDropInfo> e)
    {
        _dropCounts.Enqueue(DateTimeOffset.Now);
        PurgeOldData();
        
        // Strictly greater than: with a limit of 3 the fourth drop of the day is the first to
        // report, and every later drop reports again.
        if (_dropCounts.Count > _liveViewOptions.CurrentValue.Attributes.DeviceDrop)
        {
            OnDeviceDrop();
        }
    }

    private void PurgeOldData()
    {
        // The queue is in arrival order, so skipping entries older than today's midnight leaves
        // only today's drops.
        var dropsToday = _dropCounts
            .SkipWhile(it => it < DateTimeOffset.Now.Date);

        if (dropsToday.Any())
        {
            _dropCounts = new Queue<DateTimeOffset>(dropsToday);
        }
        else
        {
            _dropCounts = new Queue<DateTimeOffset>();
        }
    }

    public void OnEvent(DeviceDropInfo args)
    {
        // we don't coalesce device-drops for now
        // as we need to treat one-at-a-time
        // in `DeviceDropped`
    }
    
    private void OnDeviceDrop()
    {
        var topic = new TopicIdentifier {
            Kind = StandardMonitorKind.DeviceDropEvent
        };
            
        // The payload is "count,hours"; the hours value is taken from configuration, not from the
        // purge, which always keeps a calendar day.
        var value = $"{_dropCounts.Count},{_liveViewOptions.CurrentValue.Attributes.DeviceDropWindowHours}";
        var result = new LiveViewResult(value);
            
        _dataStore.PushResult(topic, result);
    }

    public void UnSubscribe(CancellationToken token)
    {
        _deviceDropEventApi.EmitEvent -= DeviceDropped;
    }
}
