/*
 * Keeps named numeric values grouped by meter and exposes each value as an observable gauge. Meter
 * names get a common prefix and are looked up case-insensitively in a concurrent map. Write and
 * Increment create a meter entry on first use, while Read and Exists only look it up, so reading
 * an unknown meter or counter returns the default and creates nothing. Every public call except
 * Dispose checks for disposal first, and Dispose empties the map and disposes each meter.
 */
using System.Collections.Concurrent;
using System.Diagnostics.Metrics;
using System.Numerics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

internal sealed class TelemetryPublisher : IDisposable, ITelemetryPublisher
{
    /// <summary>
    /// Types are matched exactly, so uint, ulong, sbyte and similar types are rejected with
    /// InvalidOperationException.
    /// </summary>
    internal static IReadOnlySet<Type> SupportedCounterTypes { get; } = new HashSet<Type>
    {
        typeof(byte),
        typeof(short),
        typeof(int),
        typeof(long),
        typeof(float),
        typeof(double),
        typeof(decimal)
    };

    public TelemetryPublisher(IMeterFactory meterFactory, string meterCommonPrefix)
    {
        ArgumentNullException.ThrowIfNull(meterFactory, nameof(meterFactory));
        // The prefix always ends in exactly one dot: "ABC" and " ABC.. " both become "ABC.", while
        // null, blank or "..." fall back to "DRATAVO.".
        MeterCommonPrefix = string.IsNullOrWhiteSpace(meterCommonPrefix?.TrimEnd('.')) ? "DRATAVO." : meterCommonPrefix.Trim().TrimEnd('.') + '.';
        _meterFactory = meterFactory;
    }

    public TelemetryPublisher(IMeterFactory meterFactory) : this(meterFactory, "DRATAVO.")
    {
    }

    public string MeterCommonPrefix { get; }

    private readonly ConcurrentDictionary<string, TelemetryPublisherMeterWithValues> _meters = new ConcurrentDictionary<string, TelemetryPublisherMeterWithValues>(StringComparer.OrdinalIgnoreCase);
    private readonly IMeterFactory _meterFactory;

    /// <summary>
    /// Read never adds a meter, and a missing meter or a missing counter both return defaultValue.
    /// </summary>
    public T Read<T>(string meterName, string counterName, T defaultValue = default!) where T : struct
    {
        ValidateCounterType(typeof(T));
        ArgumentException.ThrowIfNullOrWhiteSpace(meterName, nameof(meterName));
        ArgumentException.ThrowIfNullOrWhiteSpace(counterName, nameof(counterName));
        ObjectDisposedException.ThrowIf(IsDisposed, this);

        meterName = NormalizeName(meterName);
        return _meters.TryGetValue(meterName, out TelemetryPublisherMeterWithValues? meterWithValues)
            ? meterWithValues.Read(counterName, defaultValue)
            : defaultValue;
    }

    public void Write<T>(string meterName, string counterName, T value) where T : struct
    {
        ValidateCounterType(typeof(T));
        ArgumentException.ThrowIfNullOrWhiteSpace(meterName, nameof(meterName));
        ArgumentException.ThrowIfNullOrWhiteSpace(counterName, nameof(counterName));
        ObjectDisposedException.ThrowIf(IsDisposed, this);

        TelemetryPublisherMeterWithValues meterWithValues = CreateMeter(meterName);
        meterWithValues.Write(counterName, value);
    }

    /// <summary>
    /// CreateMeter normalizes the name a second time, but because the name already starts with the
    /// prefix, that pass leaves it unchanged.
    /// </summary>
    public T Increment<T>(string meterName, string counterName, T incrementValue) where T : struct, INumber<T>
    {
        ValidateCounterType(typeof(T));
        ArgumentException.ThrowIfNullOrWhiteSpace(meterName, nameof(meterName));
        ArgumentException.ThrowIfNullOrWhiteSpace(counterName, nameof(counterName));
        ObjectDisposedException.ThrowIf(IsDisposed, this);

        meterName = NormalizeName(meterName);
        TelemetryPublisherMeterWithValues meterWithValues = CreateMeter(meterName);
        return meterWithValues.Increment(counterName, incrementValue);
    }

    /// <summary>
    /// Unlike Read and Write, a blank name returns false here instead of throwing.
    /// </summary>
    public bool Exists(string meterName)
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
        return !string.IsNullOrWhiteSpace(meterName) && _meters.ContainsKey(NormalizeName(meterName));
    }

    public bool Exists(string meterName, string counterName)
    {
        ObjectDisposedException.ThrowIf(IsDisposed, this);
        return !string.IsNullOrWhiteSpace(meterName)
            && !string.IsNullOrWhiteSpace(counterName)
            && _meters.TryGetValue(NormalizeName(meterName), out TelemetryPublisherMeterWithValues? meter)
            && meter.Exists(counterName);
    }

    /// <summary>
    /// IsDisposed is set before the meters are removed, so any call that checks it afterwards
    /// throws instead of adding a meter.
    /// </summary>
    public void Dispose()
    {
        IsDisposed = true;
        foreach (string key in _meters.Keys.ToArray())
        {
            if (_meters.TryRemove(key, out TelemetryPublisherMeterWithValues? meterWithValues))
            {
                meterWithValues.Dispose();
            }
        }
        _meters.Clear();
    }

    private static void ValidateCounterType(Type counterType)
    {
        if (!SupportedCounterTypes.Contains(counterType))
        {
            throw new InvalidOperationException($"Type {counterType.Name} is not supported as counter value type.");
        }
    }

    /// <summary>
    /// The update delegate returns the stored value, so an existing meter and its gauges are kept,
    /// and only a new name builds a TelemetryPublisherMeterWithValues.
    /// </summary>
    private TelemetryPublisherMeterWithValues CreateMeter(string meterName)
    {
        meterName = NormalizeName(meterName);
        return _meters.AddOrUpdate(
            meterName,
            key => new TelemetryPublisherMeterWithValues(_meterFactory, key),
            (_, value) => value);
    }

    /// <summary>
    /// With prefix "DRATAVO.", the name " .cpu " becomes "DRATAVO.cpu", while "dratavo.cpu" is kept
    /// as is because the prefix test ignores case.
    /// </summary>
    private string NormalizeName(string name)
    {
        name = name.Trim();
        return name.StartsWith(MeterCommonPrefix, StringComparison.OrdinalIgnoreCase)
            ? name
            : MeterCommonPrefix + name.TrimStart('.');
    }

    public bool IsDisposed { get; private set; }
}
