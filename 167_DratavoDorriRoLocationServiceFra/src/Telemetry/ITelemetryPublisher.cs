using System.Numerics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Defines methods for publishing and accessing telemetry metrics using a named meter and counter structure.
/// </summary>
public interface ITelemetryPublisher
{
    /// <summary>
    /// Common prefix for telemetry constants.
    /// </summary>
    const string TelemetryCommonPrefix = "DRATAVO.";

    /// <summary>
    /// Gets the common prefix used for meter names across the application.
    /// </summary>
    string MeterCommonPrefix { get; }

    /// <summary>
    /// Reads the value of a specific counter within a given meter.
    /// If the meter or counter doesn't exist, default value is returned (T)
    /// </summary>
    /// <typeparam name="T">The type of the counter value, which must be a struct (i.e., value number).</typeparam>
    /// <param name="meterName">The name of the meter containing the counter.</param>
    /// <param name="counterName">The name of the counter to be read.</param>
    /// <param name="defaultValue">The value to be returned when counter doesn't exist</param>
    /// <returns>The value of the counter.</returns>
    T Read<T>(string meterName, string counterName, T defaultValue = default) where T : struct;

    /// <summary>
    /// Publishes or sets a value to a specific counter within a given meter.
    /// Works with Gauge type counter
    /// </summary>
    /// <typeparam name="T">The type of the value to be written, which must be a struct (i.e., value number).</typeparam>
    /// <param name="meterName">The name of the meter containing the counter.</param>
    /// <param name="counterName">The name of the counter to be updated.</param>
    /// <param name="value">The value to be written to the counter.</param>
    void Write<T>(string meterName, string counterName, T value) where T : struct;

    /// <summary>
    /// Increment or add to telemetry some value.
    /// </summary>
    /// <typeparam name="T">The type of the value to be written, which must be a struct (i.e., value number).</typeparam>
    /// <param name="meterName">The name of the meter containing the counter.</param>
    /// <param name="counterName">The name of the counter.</param>
    /// <param name="incrementValue">The value to be incremented with.</param>
    /// <returns>New value of the counter.</returns>
    /// <remarks>
    /// <para>
    /// The method caches internally counter to introduce efficiency since this method can be called very frequently.
    /// </para>
    /// <para>
    /// May introduce a race condition since the value is being read from the telemetry counter. It relates to handling same counter name for two types.
    /// </para>
    /// </remarks>
    T Increment<T>(string meterName, string counterName, T incrementValue) where T : struct, INumber<T>;

    /// <summary>
    /// Checks if a specified meter exists.
    /// </summary>
    /// <param name="meterName">The name of the meter to be checked.</param>
    /// <returns>True if the meter exists, false otherwise.</returns>
    bool Exists(string meterName);

    /// <summary>
    /// Checks if a specified counter exists within a given meter.
    /// </summary>
    /// <param name="meterName">The name of the meter to be checked.</param>
    /// <param name="counterName">The name of the counter to be checked.</param>
    /// <returns>True if the counter exists within the specified meter, false otherwise.</returns>
    bool Exists(string meterName, string counterName);
}
