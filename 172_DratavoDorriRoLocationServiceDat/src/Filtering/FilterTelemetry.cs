/*
 * Provides the filter step's counters by handing the shared telemetry base the filter meter name
 * and all five counter names declared on IFilterTelemetry.
 */
using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Filtering;

internal class FilterTelemetry : Common.DataAdapterTelemetry, IFilterTelemetry
{
    public FilterTelemetry(IMeterFactory factory)
        : base(factory, IFilterTelemetry.MeterName,
        [
            IFilterTelemetry.SuccessfulEventsCounter,
            IFilterTelemetry.InvalidRssiCounter,
            IFilterTelemetry.InvalidConfidenceCounter,
            IFilterTelemetry.InvalidOperationSystemCounter,
            IFilterTelemetry.NotManagedCounter,
        ])
    {
    }
}
