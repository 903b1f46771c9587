/*
 * Counts succeeded and failed queue items and publishes them as observable counters and gauges on
 * the meter from MeterItem. The public constructor uses the prefix "all"; derived classes pass
 * their own prefix.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Metrics;
using System.Threading;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry
{
    [ExcludeFromCodeCoverage]
    internal class QueueProcessorTotalMeterItem : MeterItem, IQueueProcessorTotalMeterItem
    {
        private int _successCount;
        private int _failedCount;

        public QueueProcessorTotalMeterItem(IMeterFactory factory)
            : this(factory, "all")
        {
        }

        protected QueueProcessorTotalMeterItem(IMeterFactory factory, string name)
            : base(factory)
        {
            // Each instrument reads the fields in its callback at collection time; with prefix
            // "all" this one is named "all-total-frequency".
            Meter.CreateObservableCounter<float>(
                name + "-total-frequency",
                () => _successCount + _failedCount);

            Meter.CreateObservableCounter<float>(
                name + "-succeeded-frequency",
                () => _successCount);

            Meter.CreateObservableCounter<float>(
                name + "-failed-frequency",
                () => _failedCount);

            // The gauges report the same running totals as current values under "-counter" names.
            Meter.CreateObservableGauge(
                name + "-total-counter",
                () => _successCount + _failedCount,
                null,
                null);

            Meter.CreateObservableGauge(
                name + "-succeeded-counter",
                () => _successCount,
                null,
                null);

            Meter.CreateObservableGauge(
                name + "-failed-counter",
                () => _failedCount,
                null,
                null);
        }

        public override string ShortName => "EventProcessing";

        public virtual void Update(bool success, int count)
        {
            if (success)
            {
                // Interlocked.Add keeps concurrent updates from parallel item processing from
                // losing counts; a one-item batch adds 1.
                Interlocked.Add(ref _successCount, count);
            }
            else
            {
                Interlocked.Add(ref _failedCount, count);
            }
        }
    }
}
