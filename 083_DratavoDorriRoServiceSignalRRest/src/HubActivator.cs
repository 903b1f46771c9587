/*
 * Lets SignalR create each LiveDataHub through the Unity container, so the hub gets its
 * dependencies from Unity, and disposes the hub when SignalR releases it.
 */
using System;

using Microsoft.AspNetCore.SignalR;

using Dratavo.DorriRo.Service.SignalR.RestApi.Controllers;

using Unity;

namespace Dratavo.DorriRo.Service.SignalR.RestApi
{
    class HubActivator : IHubActivator<LiveDataHub>
    {
        private readonly IUnityContainer _container;

        public HubActivator(IUnityContainer container)
        {
            _container = container ?? throw new ArgumentNullException(nameof(container));
        }

        public LiveDataHub Create()
        {
            // Each call resolves the hub again, and the plain RegisterType in Startup makes every
            // instance transient.
            return _container.Resolve<LiveDataHub>();
        }

        public void Release(LiveDataHub hub)
        {
            if (hub is null)
            {
                throw new ArgumentNullException(nameof(hub));
            }

            hub.Dispose();
        }
    }
}
