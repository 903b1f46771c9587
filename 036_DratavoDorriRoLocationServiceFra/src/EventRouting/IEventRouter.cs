/*
 * Routes one event asynchronously; contravariant TEvent lets base-type routers handle subtypes.
 */
namespace Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

public interface IEventRouter<in TEvent>
{
    Task Route(TEvent locationEvent);
}
