using System.Diagnostics.Metrics;
using Dratavo.DorriRo.LocationService.DataAdapters.Common;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;

/// <summary>Telemetry for the Cisco Spaces position data adapter.</summary>
public sealed class CiscoTelemetry : DataAdapterTelemetry
{
    /// <summary>Meter name.</summary>
    public const string CiscoMeterName = "DataAdapters.Cisco";

    /// <summary>Initializes a new instance of the <see cref="CiscoTelemetry"/> class.</summary>
    /// <param name="factory">The meter factory.</param>
    public CiscoTelemetry(IMeterFactory factory)
        : base(factory, CiscoMeterName) { }
}
