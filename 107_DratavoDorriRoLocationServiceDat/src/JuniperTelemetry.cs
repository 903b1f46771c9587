/*
 * Publishes the shared data adapter metrics under the meter name "DataAdapters.Juniper", created
 * through the injected IMeterFactory.
 */
using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;

internal class JuniperTelemetry(IMeterFactory factory) : DataAdapterTelemetry(factory, JuniperMeterName)
{
    public const string JuniperMeterName = "DataAdapters.Juniper";
}
