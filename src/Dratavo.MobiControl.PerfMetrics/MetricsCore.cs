using System.Collections.Concurrent;
using System.Diagnostics.Metrics;

namespace Dratavo.MobiControl.PerfMetrics
{
    /// <summary>
    /// Process counters, published on the "Dratavo.MobiControl.PerfMetrics" meter as
    /// "category.name".
    /// </summary>
    public static class MetricsCore
    {
        private static readonly Meter Meter = new Meter("Dratavo.MobiControl.PerfMetrics");
        private static readonly ConcurrentDictionary<string, UpDownCounter<long>> Gauges = new ConcurrentDictionary<string, UpDownCounter<long>>();
        private static readonly ConcurrentDictionary<string, Counter<long>> Totals = new ConcurrentDictionary<string, Counter<long>>();

        /// <summary>
        /// Adds one to a counter.
        /// </summary>
        /// <param name="name">Counter name.</param>
        /// <param name="category">Counter category.</param>
        /// <param name="unit">Unit of the counter.</param>
        /// <param name="cumulative">Counts a running total that only grows, rather than a current
        /// value that <see cref="DecrementCounter"/> lowers again.</param>
        public static void IncrementCounter(string name, string category, MUnit unit, bool cumulative = false)
        {
            if (cumulative)
            {
                Totals.GetOrAdd($"{category}.{name}", key => Meter.CreateCounter<long>(key, unit?.Name)).Add(1);
            }
            else
            {
                Gauge(name, category, unit).Add(1);
            }
        }

        /// <summary>
        /// Takes one from a current-value counter.
        /// </summary>
        public static void DecrementCounter(string name, string category, MUnit unit)
        {
            Gauge(name, category, unit).Add(-1);
        }

        private static UpDownCounter<long> Gauge(string name, string category, MUnit unit)
        {
            return Gauges.GetOrAdd($"{category}.{name}", key => Meter.CreateUpDownCounter<long>(key, unit?.Name));
        }
    }
}
