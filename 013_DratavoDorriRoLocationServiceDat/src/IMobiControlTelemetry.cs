/*
 * Extends the shared adapter telemetry with this adapter's meter name and two counter names. Its
 * default methods add one to those counters through the inherited Increment.
 */
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;

public interface IMobiControlTelemetry : IDataAdapterTelemetry
{
    public new const string MeterName = "DataAdapters.MobiControl";

    public const string InvalidDeviceCounter = "invalid-device-counter";

    public const string ConflictingDeviceCounter = "conflicting-device-counter";

    public void IncrementInvalidDeviceCounter() => Increment(InvalidDeviceCounter, 1);

    public void IncrementConflictingDeviceCounter() => Increment(ConflictingDeviceCounter, 1);
}
