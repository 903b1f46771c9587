/*
 * Registers this library's services with a Unity container. ConfigureServices adds the general
 * data services, and the ConfigureFindDevice extension wires the find-device pipeline of command
 * processors, data provider, service client, factory and connection manager.
 */
using Dratavo.Insight.DeviceAnalysis.Lib.Services;
using Dratavo.Insight.DeviceAnalysis.Lib.Services.FindDevice;
using Unity;
using Unity.Lifetime;

namespace Dratavo.Insight.DeviceAnalysis.Lib;

public static class DependencyInjection
{
    public static void ConfigureServices(IUnityContainer container)
    {
        // Registrations without a lifetime manager use Unity's default transient lifetime, so each
        // resolve builds a new instance.
        container.RegisterType<ConfigService>();
        container.RegisterType<IIpInfoService, IpInfoService>();
        container.RegisterType<PageService>();
        container.RegisterType<TenantService>();
        container.RegisterType<WatchlistService>();
        container.RegisterType<ProfileService>();
        container.RegisterType<PcgService>();
        container.RegisterType<DeviceService>();
        container.RegisterType<BatteryPoolService>();
    } // End of ConfigureServices

    public static void ConfigureFindDevice(this IUnityContainer container)
    {
        // Both processors share one interface and differ only by registration name, so callers
        // pick one by name or resolve them all.
        container.RegisterType<IFindDeviceXdsCommandProcessor, GetNearbyDevicesCommandProcessor>("FindHuntGetNearDev");
        container.RegisterType<IFindDeviceXdsCommandProcessor, GetNearbyDevicesInfoCommandProcessor>("FindHuntGetNearDevInfo");
        container.RegisterType<IFindDeviceDataProvider, FindDeviceDataProvider>();
        // ContainerControlledLifetimeManager keeps one instance per container for these types, so
        // any state they hold is shared by every consumer of that container.
        container.RegisterType<FindDeviceService>(new ContainerControlledLifetimeManager());
        container.RegisterType<IFindDeviceLandanixServiceClient, FindDeviceLandanixServiceClient>(new ContainerControlledLifetimeManager());
        container.RegisterType<IFindDeviceLandanixServiceFactory, FindDeviceLandanixServiceFactory>(new ContainerControlledLifetimeManager());
        container.RegisterType<Landanix.Contracts.IFindDeviceXdsService, FindDeviceService>();
        container.RegisterType<IFindDeviceConnectionManager, FindDeviceConnectionManager>(new ContainerControlledLifetimeManager());
        container.RegisterType<IFindDeviceService, FindDeviceService>();
    }
} // End of DependencyInjection
