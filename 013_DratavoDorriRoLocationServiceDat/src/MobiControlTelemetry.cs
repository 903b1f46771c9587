/*
 * Passes the meter factory, the adapter's meter name and six counter names to the base telemetry,
 * including both counters declared on the interface.
 */
using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;

internal class MobiControlTelemetry : DataAdapterTelemetry, IMobiControlTelemetry
{
    public MobiControlTelemetry(IMeterFactory factory)
        : base(factory, IMobiControlTelemetry.MeterName,
            [
                "successful-event-counter", IMobiControlTelemetry.ConflictingDeviceCounter,
                "invalid-arrived-time-counter", "invalid-authorization-counter",
                IMobiControlTelemetry.InvalidDeviceCounter, "invalid-event-counter"
            ])
    {
    }
}
