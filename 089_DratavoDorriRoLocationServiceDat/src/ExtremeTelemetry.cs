/*
 * Supplies the Extreme adapter's telemetry by giving the base DataAdapterTelemetry the injected
 * meter factory and the meter name DataAdapters.Extreme.
 */
using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;

internal class ExtremeTelemetry : DataAdapterTelemetry {
    public const string ExtremeMeterName = "DataAdapters.Extreme";

    public ExtremeTelemetry(IMeterFactory factory) : base(factory, ExtremeMeterName) {
    }
}
