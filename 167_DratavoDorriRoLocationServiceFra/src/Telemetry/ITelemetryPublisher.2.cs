using System.Numerics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Telemetry publishing provider.
/// </summary>
public interface ITelemetryPublisher
{
    /// <summary>
    /// Applies to every meter name; the ShortName of IMeterItem is documented as the name without
    /// this prefix.
    /// </summary>
    public const string TelemetryCommonPrefix = "DRATAVO.";

    /// <summary>
    /// Gets the telemetry meter name prefix, i.e. "DRATAVO.DorriRo.LocationService.API.Telemetry"
    /// </summary>
    string MeterCommonPrefix { get; }

    /// <summary>
    /// Read a counter value.
    /// </summary>
    /// <typeparam name="T">The type of the counter value.</typeparam>
    /// <param name="meterName">Meter name, which is meter's sub-namespace in .NET meter terms, like "rules".</param>
    /// <param name="counterName">Counter name, which is a sub-namespace withing the meter sub-namespace, like "hit.miss.rate".</param>
    /// <param name="defaultValue">The default value of the counter.</param>
    /// <returns>The current value of the counter.</returns>
    T Read<T>(string meterName, string counterName, T defaultValue = default)
        where T: struct;

    /// <summary>
    /// Sets the new value to the counter.
    /// </summary>
    /// <typeparam name="T">The type of the counter value.</typeparam>
    /// <param name="meterName">Meter name, which is meter's sub-namespace in .NET meter terms, like "rules".</param>
    /// <param name="counterName">Counter name, which is a sub-namespace withing the meter sub-namespace, like "hit.miss.rate".</param>
    /// <param name="value">The new value of the counter.</param>
    void Write<T>(string meterName, string counterName, T value)
        where T: struct;

    /// <summary>
    /// Increment current counter value and return the resultant value.
    /// </summary>
    /// <typeparam name="T">The type of the counter value.</typeparam>
    /// <param name="meterName">Meter name, which is meter's sub-namespace in .NET meter terms, like "rules".</param>
    /// <param name="counterName">Counter name, which is a sub-namespace withing the meter sub-namespace, like "hit.miss.rate".</param>
    /// <param name="incrementValue">The value to increment.</param>
    /// <returns>The new value of the counter.</returns>
    T Increment<T>(string meterName, string counterName, T incrementValue)
        where T : struct, INumber<T>;

    /// <summary>
    /// Returns "true" if a certain meter exists.
    /// Otherwise - "false".
    /// </summary>
    /// <param name="meterName">Meter name, which is meter's sub-namespace in .NET meter terms, like "rules".</param>
    /// <returns>Meter's existence flag.</returns>
    bool Exists(string meterName);

    /// <summary>
    /// Returns "true" if a certain meter-counter pair exists.
    /// Otherwise - "false".
    /// </summary>
    /// <param name="meterName">Meter name, which is meter's sub-namespace in .NET meter terms, like "rules".</param>
    /// <param name="counterName">Counter name, which is a sub-namespace withing the meter sub-namespace, like "hit.miss.rate".</param>
    /// <returns>Meter-counter pair existence flag.</returns>
    bool Exists(string meterName, string counterName);
}
