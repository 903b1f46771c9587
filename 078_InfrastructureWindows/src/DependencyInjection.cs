/*
 * Registers the Windows implementations of the application's abstractions with the Microsoft
 * dependency-injection container. The public extension method calls two private helpers, one for
 * polled data sources and one for event sources, then adds admin validation, registry access, HTTP
 * client support and the named-pipe connection clients. Singletons keep one shared instance for
 * the provider's lifetime, while transients are built anew on every resolve. The host calls
 * AddWindowsInfrastructureServices while building its service collection, before the provider is
 * built.
 */
using System.Diagnostics.CodeAnalysis;
using Application.Abstractions;
using Application.Core.PridaraBus;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Strategies.Bluetooth.Abstractions;
using Domain.ValueObjects;
using Infrastructure.Abstractions;
using Infrastructure.Windows.Actions;
using Infrastructure.Windows.Api;
using Infrastructure.Windows.Bluetooth;
using Infrastructure.Windows.Helpers;
using Infrastructure.Windows.Pipes;
using Microsoft.Extensions.DependencyInjection;
using Windows.Devices.Geolocation;

namespace Infrastructure.Windows;

[ExcludeFromCodeCoverage]
public static class DependencyInjection
{
    /// <summary>
    ///     Registers Windows-specific infrastructure services.
    /// </summary>
    public static void AddWindowsInfrastructureServices(this IServiceCollection services)
    {
        // Each helper adds registrations for distinct service types, so the order of these two
        // calls does not change what gets resolved.
        services.RegisterWindowsApis();
        services.RegisterEventCollectors();
        services.AddTransient<IAdminAccessValidator, WindowsAdminValidator>();
        services.AddTransient<RegistryHelper>();
        // Registers IHttpClientFactory and its supporting services so that HttpClient instances
        // can be obtained from the container.
        services.AddHttpClient();

        // Register the concrete client as Singleton.
        // This ensures only ONE instance of PridaraUiPipeClient exists in the entire app.
        services.AddSingleton<IPridaraConnection, PridaraUiPipeClient>();
        // The XAC pipe client is a singleton because it owns one persistent pipe, its write lock
        // and its mux subscription, and all of these must be shared by every consumer.
        services.AddSingleton<IXacConnection, XacPipeClient>();
        services.AddSingleton<PridaraTrayPipeClient>();
        // The factory returns the already-registered concrete singleton, so IWinTrayConnection and
        // PridaraTrayPipeClient resolve to the same object. A plain
        // AddSingleton<IWinTrayConnection, PridaraTrayPipeClient> would create a second,
        // independent instance.
        services.AddSingleton<IWinTrayConnection>(sp => sp.GetRequiredService<PridaraTrayPipeClient>());
    }

    private static void RegisterEventCollectors(this IServiceCollection services)
    {
        // Event sources are singletons, so every subscriber attaches to the same instance.
        services.AddSingleton<IEventApi<ForegroundAppInfo>, WindowsForegroundEventApi>();
        services.AddSingleton<IEventApi<BatteryInfo>, WindowsBatteryEventApi>();
        services.AddSingleton<IEventApi<NetworkInfo>, WindowsNetworkEventApi>();
        services.AddSingleton<IEventApi<DeviceDropInfo>, WindowsDeviceDropApi>();
        services.AddSingleton<IEventApi<LocationInfo>, WindowsLocationEventApi>();
    }

    private static void RegisterWindowsApis(this IServiceCollection services)
    {
        // Data sources mix lifetimes: these singletons keep one instance across all resolves,
        // while the transient registrations below build a fresh instance for each consumer.
        services.AddSingleton<IExternalApi<CpuInfo>, WindowsCpuApi>();
        services.AddTransient<IExternalApi<BatteryInfo>, WindowsBatteryApi>();
        services.AddTransient<IExternalApi<MemoryInfo>, WindowsMemoryApi>();
        services.AddTransient<IExternalApi<VpnInfo>, WindowsVpnStatusApi>();
        services.AddTransient<IExternalApi<InstalledAppInfo>, WindowsInstalledAppApi>();
        services.AddTransient<IExternalApi<CellularInfo>, WindowsCellularApi>();
        services.AddTransient<IExternalApi<StorageInfo>, WindowsStorageApi>();
        services.AddTransient<IExternalApi<AppDataUsageInfo>, WindowsAppDataUsageApi>();
        services.AddTransient<IExternalApi<VirusScanInfo>, WindowsVirusScanApi>();
        services.AddTransient<IExternalApi<RebootInfo>, WindowsRebootApi>();
        services.AddTransient<IExternalApi<BluetoothInfo>, WindowsBluetoothApi>();
        services.AddSingleton<IExternalApi<SmartBatteryInfo>, WindowsSmartBatteryApi>();
        services.AddSingleton<IExternalApi<WifiInfo>, WindowsWifiApi>();
        services.AddSingleton<IExternalApi<WifiExternalInfo>, WindowsWifiExternalApi>();
        services.AddSingleton<IExternalApi<LocationInfo>, WindowsLocationApi>();
        services.AddSingleton<IExternalApi<ConnectedNetwork>, WindowsConnectionApi>();

        // FMD Implementation
        services.AddSingleton<Geolocator>();
        // Geolocator, registered just above as a concrete singleton, gives every consumer that
        // takes it directly the same geolocation object.
        services.AddTransient<ISystemDetailsApi, WindowsSystemDetailsApi>();
        services.AddSingleton<ISleepWatcher, WindowsSleepApi>();
        services.AddSingleton<IBluetoothLEScanner, BluetoothLEScanner>();
        services.AddSingleton<IBluetoothLEAdvertiser, BluetoothLEAdvertiser>();
        services.AddSingleton<IBluetoothRadio, BluetoothRadio>();
        // The action types are registered as concrete classes with no interface, so consumers must
        // request BeepAction, VibrateAction and FlashAction by their class type.
        services.AddSingleton<BeepAction>();
        services.AddSingleton<VibrateAction>();
        services.AddSingleton<FlashAction>();
        services.AddSingleton<IActionDispatcher, ActionDispatcher>();
        services.AddTransient<ICryptographerApi, WindowsCryptographerApi>();
        services.AddTransient<IPingApi, WindowsPingApi>();
    }
}
