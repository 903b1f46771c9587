/*
 * Per-event-type meter publishing the same instruments as the total meter, prefixed with the event
 * type's readable name, that also forwards each update to the shared total meter.
 */
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using System.Diagnostics.CodeAnalysis;
using System.Diagnostics.Metrics;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry
{
    [ExcludeFromCodeCoverage]
    [SuppressMessage("Major Code Smell", "S2436:Types and methods should not have too many generic parameters", Justification = "Nope. This is required.")]
    [SuppressMessage("Major Code Smell", "S2326:Unused type parameters should be removed", Justification = "Nope. We do actually use TEvent in the constructor below.")]
    internal sealed class QueueProcessorMeterItem<TEvent>(
        IMeterFactory factory,
        IQueueProcessorTotalMeterItem totalMeter) : QueueProcessorTotalMeterItem(factory, typeof(TEvent).ReadableTypeName()), IQueueProcessorMeterItem<TEvent>
    {
        private readonly IQueueProcessorTotalMeterItem _totalMeter = totalMeter;

        /// <summary>
        /// Updating both meters lets the shared total cover every event type while each type keeps
        /// its own counts.
        /// </summary>
        public override void Update(bool success, int count)
        {
            _totalMeter.Update(success, count);
            base.Update(success, count);
        }
    }
}
