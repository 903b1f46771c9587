/*
 * Per-TEvent variant of the queue processor meter, with the same Update(success, count).
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;

public interface IQueueProcessorMeterItem<TEvent>
    : Framework.Core.Telemetry.IMeterItem
{
    void Update(bool success, int count);
}
