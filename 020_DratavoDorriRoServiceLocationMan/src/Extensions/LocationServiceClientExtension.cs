namespace Dratavo.DorriRo.Service.LocationManager.Api.Extensions
{
    using System;
    using System.Threading.Tasks;
    using log4net;
    using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
    using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;

    /// <summary>
    /// Client Extension
    /// </summary>
    public static class LocationServiceClientExtension
    {
        /// <summary>
        /// Routes to a particular subscriber
        /// </summary>
        /// <param name="client">The client</param>
        /// <param name="id">id of the receiver</param>
        /// <param name="eventToRoute">The event</param>
        /// <param name="log"> logger</param>
        public static async Task RouteEvent<T>(this ILocationServiceClient client, Guid id, T eventToRoute, ILog log)
        {
            // A missing client only logs a warning and returns, so callers never get an exception
            // for an event that was not routed.
            if (client == null)
            {
                log?.Warn("Location service client is Null! No event has been routed.");
                return;
            }

            // Looks up the router registered under this id for the event type T. If none is found,
            // the event is logged as not routed and dropped.
            var router = await client.GetService<IEventRouter<T>>(id);
            if (router != null)
            {
                await router.Route(eventToRoute);
            }
            else
            {
                log?.WarnFormat("EventRouterService with id: {0} is Null! No event has been routed.", id);
            }
        }
    }
}
