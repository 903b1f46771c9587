/*
 * Meter item whose only added member is a parameterless Update.
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

public interface IEventRouterTotalMeterItem
    : Framework.Core.Telemetry.IMeterItem
{
    void Update();
}
