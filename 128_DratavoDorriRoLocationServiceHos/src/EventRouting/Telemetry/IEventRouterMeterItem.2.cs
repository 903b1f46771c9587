using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;

namespace Dratavo.DorriRo.LocationService.Hosting.Server.EventRouting.Telemetry;

/// <summary>
/// Per event type router telemetry, updated once for each routed event.
/// </summary>
public interface IEventRouterMeterItem<TEvent> : IMeterItem
{
    /// <summary>
    /// Called to update the number of events being handled by a specific event router
    /// </summary>
    void Update();
}
