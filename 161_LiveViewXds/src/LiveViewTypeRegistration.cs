/*
 * Registers the LiveView types in a Unity container, building the data provider with the given
 * connection string. Session storage and the LiveView service are each created once per container
 * and shared under every interface they implement. The remaining registrations use Unity's default
 * lifetime, which creates a new instance on each resolve.
 */
using LiveView.Xds.MobiControl;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace LiveView.Xds
{
    public class LiveViewTypeRegistration
    {
        public static void Register(IUnityContainer container, string liveViewConnectionString)
        {
            // InjectionConstructor makes Unity use the constructor that takes a single string
            // argument.
            container.RegisterType<ILiveViewDataProvider, LiveViewDataProvider>(
                new InjectionConstructor(liveViewConnectionString));

            container.RegisterType<IMobiControlLiveViewClientFactory, MobiControlLiveViewClientFactory>();
            // Registered under the name "GetMenuInfo", so it is resolved by that name and not as
            // the default ILiveViewMessageProcessor.
            container.RegisterType<ILiveViewMessageProcessor, GetMenuInfoProcessor>("GetMenuInfo");
            container.RegisterType<ILiveViewMessageHandler, LiveViewMessageHandler>();

            // register LiveViewSessionStorage as ContainerControlledLifetimeManager to keep same instance.
            container.RegisterType<LiveViewSessionStorage>(new ContainerControlledLifetimeManager());
            // Both storage interfaces resolve the concrete singleton, so all callers share one set
            // of session dictionaries.
            container.RegisterFactory<ILiveViewSessionStorage>(s => s.Resolve<LiveViewSessionStorage>());
            container.RegisterFactory<Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView.ILiveViewSessionStorage>(s => s.Resolve<LiveViewSessionStorage>());

            // register LiveViewService as a singleton instance.
            container.RegisterType<LiveViewService>(new ContainerControlledLifetimeManager());
            // Both service interfaces forward to the single LiveViewService instance.
            container.RegisterFactory<Landanix.Contracts.ILiveViewXdsService>(s => s.Resolve<LiveViewService>());
            container.RegisterFactory<ILiveViewService>(s => s.Resolve<LiveViewService>());
        }
    }
}
