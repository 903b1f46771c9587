/*
 * Publishes comm registration and connection metrics. Successes and failures are counted with
 * atomic increments. Four observable gauges report the two counts, their sum as attempts, and the
 * live size of a connection collection.
 */
using System.Collections;
using System.Diagnostics.Metrics;

using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.Comm.Telemetry;

internal class CommConnectionMeterItem : MeterItem, ICommConnectionMeterItem
{
    public const string SuccessCounterName = "successful-registrations-counter";
    public const string FailedCounterName = "failed-registrations-counter";
    public const string TotalCounterName = "registrations-attempted-counter";
    public const string CurrentCounterName = "current-connections-counter";

    private int _failedCount;
    private int _successCount;

    public CommConnectionMeterItem(IMeterFactory factory) : base(factory)
    {
    }

    /// <summary>
    /// Gauges are only published after this call, and each call creates another set. The
    /// connections collection is read live at every observation rather than copied.
    /// </summary>
    public void Initialize(ICollection connections)
    {
        Meter.CreateObservableGauge(CommConnectionMeterItem.FailedCounterName, () => _failedCount);
        Meter.CreateObservableGauge(CommConnectionMeterItem.SuccessCounterName, () => _successCount);
        // Attempts are derived rather than stored; for example, 3 failures and 7 successes give
        // 10.
        Meter.CreateObservableGauge(CommConnectionMeterItem.TotalCounterName, () => _failedCount + _successCount);
        Meter.CreateObservableGauge(CommConnectionMeterItem.CurrentCounterName, () => connections.Count);
    }

    public override string ShortName => "CommConnection";

    public void ConnectedSuccessfully()
    {
        // Interlocked keeps concurrent registrations from losing increments.
        Interlocked.Increment(ref _successCount);
    }

    public void ConnectionFailed()
    {
        Interlocked.Increment(ref _failedCount);
    }
}
