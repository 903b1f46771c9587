/*
 * Registers the find-device command processors and their supporting services in a Unity container.
 * Each processor is registered under IFindDeviceXdsCommandProcessor with a distinct name, so a
 * caller can resolve the processor for a command by that name. Two processor classes each serve
 * two command names, and the name is injected into their SupportedCommand property when they are
 * resolved. The session manager, service client, factory, connection manager and concrete
 * FindDeviceService use a container-controlled lifetime, so each has one instance per container.
 * The data provider and the service interfaces have no lifetime manager, so Unity's default
 * transient lifetime gives a new instance on each resolve.
 */
using Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib.Services.FindDevice;
using Unity;
using Unity.Injection;
using Unity.Lifetime;

namespace Dratavo.DorriRo.Service.Insight.DeviceAnalysis.Lib
{
    /// <summary>
    /// Dependency Injection
    /// </summary>
    public static partial class DependencyInjection
    {
        /// <summary>
        /// Registers the Services and Providers with the Unity container in the Dependency Injection framework.
        /// </summary>
        public static void ConfigureFindDevice(this IUnityContainer container)
        {
            // FindDeviceXdsCommandProcessor
            string commandName;

            // commandName is reused across the pairs of lines below. Each registration reads its
            // current value at the moment of the call, so the registration name and the injected
            // SupportedCommand always match.
            commandName = "FindHuntBegin";
            // InjectionProperty sets SupportedCommand to "FindHuntBegin" after construction. The
            // same class is registered again for "FindHuntInfo", where the property gets that
            // value instead.
            container.RegisterType<IFindDeviceXdsCommandProcessor, DefaultFindHuntCommandProcessor>(commandName, new InjectionProperty(nameof(DefaultFindHuntCommandProcessor.SupportedCommand), commandName));

            commandName = "FindHuntInfo";
            container.RegisterType<IFindDeviceXdsCommandProcessor, DefaultFindHuntCommandProcessor>(commandName, new InjectionProperty(nameof(DefaultFindHuntCommandProcessor.SupportedCommand), commandName));

            commandName = "FindHuntFound";
            // "FindHuntFound" and "FindHuntStop" share FindHuntTerminateCommandProcessor and are
            // told apart only by the injected SupportedCommand value.
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntTerminateCommandProcessor>(commandName, new InjectionProperty(nameof(FindHuntTerminateCommandProcessor.SupportedCommand), commandName));

            commandName = "FindHuntStop";
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntTerminateCommandProcessor>(commandName, new InjectionProperty(nameof(FindHuntTerminateCommandProcessor.SupportedCommand), commandName));

            // No property is injected from here on. Each of these processor classes is registered
            // under exactly one command name.
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntStartCommandProcessor>("FindHuntStart");

            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntLockSessionCommandProcessor>("FindHuntLockSess");
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntUnlockSessionCommandProcessor>("FindHuntUnlockSess");
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntKeepAliveCommandProcessor>("FindHuntSessKeepAlive");
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntClearSessionLogCommandProcessor>("FindHuntClearSessLog");

            container.RegisterType<IFindDeviceXdsCommandProcessor, FindDeviceInfoCommandProcessor>("FindHuntGetDevInfo");
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntGetSessionsCommandProcessor>("FindHuntGetSessLst");
            container.RegisterType<IFindDeviceXdsCommandProcessor, FindHuntGetSessionLogCommandProcessor>("FindHuntGetSessInfo");

            container.RegisterType<IFindDeviceXdsCommandProcessor, GetNearbyDevicesCommandProcessor>("FindHuntGetNearDev");
            container.RegisterType<IFindDeviceXdsCommandProcessor, GetNearbyDevicesInfoCommandProcessor>("FindHuntGetNearDevInfo");
            container.RegisterType<IFindDeviceXdsCommandProcessor, GetMcInstanceCommandProcessor>("GetMcInstance");

            container.RegisterType<IFindDeviceXdsCommandProcessor, SetSnoozeDeviceCommandProcessor>("SnoozeDevice");
            container.RegisterType<IFindDeviceXdsCommandProcessor, SetUnsnoozeDeviceCommandProcessor>("UnsnoozeDevice");
            container.RegisterType<IFindDeviceXdsCommandProcessor, SetMarkAsLostCommandProcessor>("MarkDeviceLostStatus");

            container.RegisterType<IFindDeviceXdsCommandProcessor, GetDevicesByFilterCommandProcessor>("GetDevicesByFilter");
            container.RegisterType<IFindDeviceXdsCommandProcessor, GetDeviceHuntStatusCommandProcessor>("DeviceHuntStatus");

            // data provider
            container.RegisterType<IFindDeviceDataProvider, FindDeviceDataProvider>();

            // One HuntSessionManager per container, so every processor resolved from this
            // container receives the same instance.
            container.RegisterType<IHuntSessionManager, HuntSessionManager>(new ContainerControlledLifetimeManager());

            // Resolving the concrete FindDeviceService type gives one shared instance per
            // container.
            container.RegisterType<FindDeviceService>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFindDeviceLandanixServiceClient, FindDeviceLandanixServiceClient>(new ContainerControlledLifetimeManager());
            container.RegisterType<IFindDeviceLandanixServiceFactory, FindDeviceLandanixServiceFactory>(new ContainerControlledLifetimeManager());

            // Maps the Landanix contract interface to the same FindDeviceService class.
            container.RegisterType<Landanix.Contracts.IFindDeviceXdsService, FindDeviceService>();
            container.RegisterType<IFindDeviceConnectionManager, FindDeviceConnectionManager>(new ContainerControlledLifetimeManager());

            // Service Layer
            container.RegisterType<IFindDeviceService, FindDeviceService>();
        }
    }
}
