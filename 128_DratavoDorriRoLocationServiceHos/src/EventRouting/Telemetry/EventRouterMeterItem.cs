using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using System.Diagnostics.Metrics;
using System.Threading;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

/// <summary>
/// Holds metadata about a type of location event being routed.
/// </summary>
/// <typeparam name="TEvent">The type of event to hold metrics about.</typeparam>
internal sealed class EventRouterMeterItem<TEvent> : MeterItem, IEventRouterMeterItem<TEvent>
{
    /// <summary>
    /// Running total of events of this type routed, read by the observable counter on each
    /// collection.
    /// </summary>
    private int _totalCount;

    /// <summary>
    /// Initializes a new instance of the <see cref="EventRouterMeterItem{TEvent}"/> class.
    /// </summary>
    /// <param name="factory">The meter factory to create the meter with.</param>
    public EventRouterMeterItem(IMeterFactory factory)
        : base(factory)
    {
        // Counter name includes the readable event type name, so each event type reports under its
        // own instrument.
        Meter.CreateObservableCounter(TotalCounterByTypeName, () => _totalCount);
    }

    /// <summary>
    /// Gets the type name of the event routed.
    /// </summary>
    public static string TypeName => TypeHelper.ReadableTypeName(typeof(TEvent));

    /// <summary>
    /// Gets the name of the total counter by type to report values for.
    /// </summary>
    public static string TotalCounterByTypeName => $"DRATAVO.LocationServer.{TypeName}-total-counter";

    /// <inheritdoc />
    public override string ShortName => "EventRouting";

    /// <inheritdoc />
    public void Update()
    {
        // Interlocked because routing runs concurrently; the int wraps past int.MaxValue.
        Interlocked.Increment(ref _totalCount);
    }
}
