using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;

/// <summary>
/// Per event type queue processor telemetry, fed with the outcome of the last event and current
/// processing count.
/// </summary>
public interface IQueueProcessorMeterItem<TEvent> : IMeterItem
{
    /// <summary>
    /// Called to update the number of processed events currently being handled by a queue processor.
    /// </summary>
    /// <param name="success">Indicates whether the last processed event was successful</param>
    /// <param name="count">Number of currently processed events</param>
    void Update(bool success, int count);
}
