/*
 * Registers the Aruba adapter's metrics with the shared data-adapter telemetry under the meter
 * name DataAdapters.Aruba.
 */
using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

internal class ArubaTelemetry : DataAdapterTelemetry
{
    public const string ArubaMeterName = nameof(DataAdapters) + "." + nameof(Aruba);

    public ArubaTelemetry(IMeterFactory factory)
        : base(factory, ArubaMeterName)
    {
    }
}
