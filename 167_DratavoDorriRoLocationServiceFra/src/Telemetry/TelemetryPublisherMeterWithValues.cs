/*
 * Holds the current values of one meter's instruments and publishes each value as an observable
 * gauge. The gauge callback reads the stored value whenever the meter is collected. Write replaces
 * a value and Increment adds to it, and both register the gauge only when an instrument name is
 * first added.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Globalization;
using System.Numerics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

internal sealed class TelemetryPublisherMeterWithValues : IDisposable
{
    private readonly Meter _meter;
    /// <summary>
    /// Values are stored boxed, keyed case-insensitively, and converted to the caller's T on each
    /// read.
    /// </summary>
    private readonly ConcurrentDictionary<string, object> _measurements = new ConcurrentDictionary<string, object>(StringComparer.OrdinalIgnoreCase);

    internal TelemetryPublisherMeterWithValues(IMeterFactory meterFactory, string meterName)
    {
        _meter = meterFactory.Create(meterName);
    }

    internal void Write<T>(string instrumentName, T value) where T : struct
    {
        lock (_measurements)
        {
            // The lock makes the add delegate run once per new name, so each instrument gets
            // exactly one gauge.
            _measurements.AddOrUpdate(instrumentName, key =>
            {
                // The gauge keeps the T of the first call, and values of another supported type
                // written later are converted to it.
                _meter.CreateObservableGauge(key, () => (T)Convert.ChangeType(_measurements[key], typeof(T), CultureInfo.InvariantCulture));
                return value;
            }, (_, _) => value);
        }
    }

    internal T Read<T>(string instrumentName, T defaultValue) where T : struct
    {
        return _measurements.TryGetValue(instrumentName, out object? value)
            ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture)
            : defaultValue;
    }

    internal T Increment<T>(string instrumentName, T incrementValue) where T : struct, INumber<T>
    {
        lock (_measurements)
        {
            // An existing value is converted to T before adding, so a stored 5 incremented by 3
            // returns 8, and a new name starts at the increment itself.
            object value = _measurements.AddOrUpdate(instrumentName, key =>
            {
                _meter.CreateObservableGauge(key, () => (T)Convert.ChangeType(_measurements[key], typeof(T), CultureInfo.InvariantCulture));
                return incrementValue;
            },
            (_, existing) => (T)Convert.ChangeType(existing, typeof(T), CultureInfo.InvariantCulture) + incrementValue);

            return (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture);
        }
    }

    internal bool Exists(string instrumentName)
    {
        return _measurements.ContainsKey(instrumentName);
    }

    public void Dispose()
    {
        _meter.Dispose();
        _measurements.Clear();
    }
}
