using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using System.Diagnostics.Metrics;
using System.Threading;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

/// <summary>
/// Holds metadata about a all location events routed.
/// </summary>
internal sealed class EventRouterTotalMeterItem : MeterItem, IEventRouterTotalMeterItem
{
    /// <summary>
    /// Running total over all event types, incremented alongside each per-type counter.
    /// </summary>
    private int _totalCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventRouterTotalMeterItem"/> class.
    /// </summary>
    /// <param name="factory">The meter factory to create the meter with.</param>
    public EventRouterTotalMeterItem(IMeterFactory factory)
        : base(factory)
    {
        // One shared counter name; every event type routed adds to it.
        Meter.CreateObservableCounter(TotalCounterName, () => _totalCount);
    }

    /// <summary>
    /// Get the name for the total counter.
    /// </summary>
    public static string TotalCounterName => "DRATAVO.LocationServer.all-total-counter";

    /// <inheritdoc />
    public override string ShortName => "EventRouting";

    /// <inheritdoc />
    public void Update()
    {
        // Interlocked for concurrent callers; wraps past int.MaxValue like the per-type counter.
        Interlocked.Increment(ref _totalCount);
    }
}
