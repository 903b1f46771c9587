/*
 * Meter item updated with a success flag and a count on each call.
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventProcessing.Telemetry;

public interface IQueueProcessorTotalMeterItem
    : Framework.Core.Telemetry.IMeterItem
{
    void Update(bool success, int count);
}
