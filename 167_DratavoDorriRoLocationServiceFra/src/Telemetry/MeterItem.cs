using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

/// <summary>
/// Provides a base class for meter items.
/// </summary>
public abstract class MeterItem : IMeterItem
{
    /// <summary>
    /// Reserved prefix for the Meter name, with the form "DRATAVO.LocationServer.".
    /// </summary>
    public const string TelemetryCommonPrefix = "DRATAVO.LocationServer.";

    /// <summary>
    /// Create an instance of a <see cref="IMeterItem"/>.
    /// </summary>
    /// <param name="meterFactory">The factory used to create the meter.</param>
    /// <exception cref="System.ArgumentNullException">Thrown when <paramref name="meterFactory"/> is null.</exception>
    protected MeterItem(IMeterFactory meterFactory)
    {
        _meterFactory = meterFactory ?? throw new ArgumentNullException(nameof(meterFactory));
    }

    private readonly IMeterFactory _meterFactory;

    /// <inheritdoc cref="IMeterItem.FullName"/>
    public string FullName => Meter.Name;

    /// <inheritdoc cref="IMeterItem.ShortName"/>
    public abstract string ShortName { get; }

    /// <inheritdoc cref="IMeterItem.Meter"/>
    public Meter Meter => _meterFactory.CreateDratavoMeter(ShortName);
}
