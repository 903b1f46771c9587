/*
 * Derives the net battery change from the BATTERY_LEVEL history in the live view data store rather
 * than from the device. It reports NotYetCollected until a successful level reading is stored.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryNetChangeMonitor :IPeriodicMonitor<BatteryInfo>
{
    private readonly ILiveViewDataStore _datastore;

    public BatteryNetChangeMonitor(ILiveViewDataStore datastore)
    {
        _datastore = datastore;
    }

    public void Initialize(TopicIdentifier topic)
    {
    }

    public Task<LiveViewResult> Monitor()
    {
        // Reads the stored results of the level topic, not of the topic passed to Initialize.
        var datas = _datastore.GetResults(new TopicIdentifier { Kind = StandardMonitorKind.BATTERY_LEVEL })
            .ToList();

        // Failed readings are dropped, and the second case of each remaining value is taken as the
        // level.
        var batteryDatas = datas.Where(x => x.Error == null).Select(x => x.Value.AsT1).ToList();

        if (batteryDatas.Count == 0)
        {
            return Task.FromResult(new LiveViewResult(LiveViewErrors.NotYetCollected));
        }

        return Task.FromResult(new LiveViewResult(ComputeNetChange(batteryDatas)));
    }

    public Task Flush() => Task.CompletedTask;

    /// <summary>
    /// The step sums telescope to the last level minus the first, and the result can be negative.
    /// For 80, 75, 78, 70 it gives -5 + 3 - 8 = -10, which equals 70 - 80. A single reading gives
    /// 0.
    /// </summary>
    private static int ComputeNetChange(IList<int> levels)
    {
        var last = levels.First();
        int delta = 0;
        foreach (var level in levels.Skip(1))
        {
            delta += level - last;
            last = level;
        }
        return delta;
    }
}
