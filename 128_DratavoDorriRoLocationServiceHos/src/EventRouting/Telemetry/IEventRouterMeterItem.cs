/*
 * Per-TEvent variant of the event router meter, with a parameterless Update.
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

public interface IEventRouterMeterItem<TEvent>
    : Framework.Core.Telemetry.IMeterItem
{
    void Update();
}
