/*
 * Base for per-adapter telemetry that keeps named integer counters in a case-insensitive
 * concurrent map and publishes each one as an observable gauge on a meter. The set of counters is
 * fixed when the object is built: Increment changes only known names, and Read returns 0 for
 * unknown ones.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Common;

public abstract class DataAdapterTelemetry : IDataAdapterTelemetry
{
    public string ShortName { get; }

    protected DataAdapterTelemetry(IMeterFactory meterFactory, string meterName, IEnumerable<string> countersNames)
    {
        ArgumentNullException.ThrowIfNull(countersNames);
        ShortName = meterName;
        var meter = meterFactory.CreateDratavoMeter(ShortName);
        foreach (var counterName in countersNames)
        {
            // The field initializer runs before this constructor body, so the map already exists;
            // a repeated name just resets its count to 0.
            _countersValues.AddOrUpdate(counterName, 0, static (_, __) => 0);
            // The gauge calls Read on each metrics collection, so it always reports the live count
            // for this name.
            meter.CreateObservableGauge<int>(counterName, () => Read(counterName));
        }
    }

    /// <summary>
    /// Defaults to the five standard counters declared on IDataAdapterTelemetry.
    /// </summary>
    protected DataAdapterTelemetry(IMeterFactory meterFactory, string meterName) : this(meterFactory, meterName, new[]
    {
        IDataAdapterTelemetry.SuccessfulEventsCounter,
        IDataAdapterTelemetry.InvalidArrivedTimeCounter,
        IDataAdapterTelemetry.InvalidAuthorizationCounter,
        IDataAdapterTelemetry.InvalidEventCounter,
        IDataAdapterTelemetry.InvalidFloorCounter
    })
    {
    }

    public int Increment(string counterName, int increment = 1)
    {
        // For an unknown name nothing is created and 0 is returned; otherwise, for example,
        // Increment("Invalid-Floor-Counter", 2) on a count of 3 returns 5, because names match
        // case-insensitively.
        return _countersValues.ContainsKey(counterName)
            ? _countersValues.AddOrUpdate(counterName, increment, (_, value) => value + increment)
            : 0;
    }

    public int Read(string counterName)
    {
        // An unregistered name reads as 0, the default for int.
        return _countersValues.GetValueOrDefault(counterName);
    }

    public bool HasCounter(string counterName)
    {
        return _countersValues.ContainsKey(counterName);
    }

    private readonly ConcurrentDictionary<string, int> _countersValues = new(StringComparer.OrdinalIgnoreCase);
}
