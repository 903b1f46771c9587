/*
 * Derives the total battery drop from the BATTERY_LEVEL history in the live view data store
 * instead of calling the device. It only has data once level readings have been pushed there;
 * until then it reports NotYetCollected.
 */
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryDropChangeMonitor :IPeriodicMonitor<BatteryInfo>
{
    private readonly ILiveViewDataStore _datastore;

    public BatteryDropChangeMonitor(ILiveViewDataStore datastore)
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

        return Task.FromResult(new LiveViewResult(ComputeChargeDrop(batteryDatas)));
    }

    public Task Flush() => Task.CompletedTask;

    /// <summary>
    /// Sums only the decreases between neighbouring levels, in store order, so rises add nothing.
    /// For 80, 75, 78, 70 it gives 5 + 8 = 13, and a single reading gives 0.
    /// </summary>
    private static int ComputeChargeDrop(IList<int> levels)
    {
        var last = levels.First();
        int delta = 0;
        foreach (var level in levels.Skip(1))
        {
            delta += Math.Max(0, last - level);
            last = level;
        }
        return delta;
    }
}
