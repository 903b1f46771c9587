/*
 * Registers the Linux implementations of the application's abstractions with the
 * dependency-injection container in one extension method. Data sources for device information are
 * registered as transient, so each resolution builds a fresh instance. The Bluetooth, dispatcher
 * and tray services are singletons shared by every consumer. The connection classes defined
 * alongside loop each written payload back to their own DataReceived subscribers as text and
 * report start and stop as already complete.
 */
using Domain.ValueObjects;
using Application.Abstractions;
using Application.Core.PridaraBus;
using Application.Features.FMD.AbstractionLayer.Abstractions;
using Application.Features.FMD.Interfaces;
using Application.Features.FMD.Strategies.Bluetooth.Abstractions;
using Infrastructure.Abstractions;
using Infrastructure.Linux;
using Infrastructure.Linux.Api;
using Microsoft.Extensions.DependencyInjection;

namespace Infrastructure.Linux;

public static class DependencyInjection
{
    /// <summary>
    /// Call once while building the container; each AddTransient or AddSingleton appends a
    /// descriptor, so a second call would add duplicates, single-service resolution would take the
    /// last one and enumerating the service would return both.
    /// </summary>
    public static void AddLinuxInfrastructureServices(this IServiceCollection services)
    {
        services.AddTransient<IAdminAccessValidator, LinuxRootValidator>();

        // Each polled data type maps to one fetcher; the same value type may also have an event
        // source below, such as BatteryInfo and LocationInfo, because IExternalApi and IEventApi
        // are distinct service types and do not collide.
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.BatteryInfo>, LinuxBatteryApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.CpuInfo>, LinuxCpuApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.StorageInfo>, LinuxStorageApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.MemoryInfo>, LinuxMemoryApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.LocationInfo>, Infrastructure.Linux.Api.LinuxLocationApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.CellularInfo>, Infrastructure.Linux.Api.LinuxCellularApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.InstalledAppInfo>, LinuxInstallerAppApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.SmartBatteryInfo>, LinuxSmartBatteryApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.VpnInfo>, LinuxVpnApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.WifiInfo>, LinuxWifiApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.WifiExternalInfo>, Infrastructure.Linux.Api.LinuxWifiExternalApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.VirusScanInfo>, LinuxVirusScanApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.RebootInfo>, LinuxRebootApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.AppDataUsageInfo>, LinuxAppDataUsageApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.ConnectedNetwork>, Infrastructure.Linux.Api.LinuxConnectionApi>();
        services.AddTransient<Application.Abstractions.IExternalApi<Domain.ValueObjects.BluetoothInfo>, Infrastructure.Linux.Api.LinuxBluetoothApi>();

        // Event-driven sources, resolved separately from the polled fetchers above.
        services.AddTransient<Application.Abstractions.IEventApi<Domain.ValueObjects.ForegroundAppInfo>, LinuxForegroundEventApi>();
        services.AddTransient<Application.Abstractions.IEventApi<Domain.ValueObjects.BatteryInfo>, LinuxBatteryEventApi>();
        services.AddTransient<Application.Abstractions.IEventApi<Domain.ValueObjects.NetworkInfo>, LinuxNetworkEventApi>();
        services.AddTransient<Application.Abstractions.IEventApi<Domain.ValueObjects.DeviceDropInfo>, Infrastructure.Linux.Api.LinuxDeviceDropApi>();
        services.AddTransient<Application.Abstractions.IEventApi<Domain.ValueObjects.LocationInfo>, LinuxLocationEventApi>();

        // Registered as its own concrete type rather than an interface, so consumers must request
        // ShellRunner directly; it holds no state, so a new instance per resolution costs nothing
        // beyond allocation.
        services.AddTransient<Infrastructure.Linux.Utils.ShellRunner>();

        // These connection registrations are transient, so two consumers resolving the same
        // interface get different instances, and a subscriber on one will not see Write calls made
        // on the other.
        services.AddTransient<IPridaraConnection, MockUiConnection>();
        services.AddTransient<Application.Abstractions.IXacConnection, MockMellerexConnection>();
        services.AddTransient<Application.Abstractions.ISystemDetailsApi, Infrastructure.Linux.Api.LinuxSystemDetailsApi>();
        services.AddTransient<Application.Abstractions.ISleepWatcher, LinuxSleepApi>();
        
        services.AddTransient<Application.Abstractions.ICryptographerApi, Infrastructure.Linux.Api.LinuxCryptographerApi>();
        services.AddTransient<IPingApi, Infrastructure.Linux.Api.LinuxPingApi>();

        // One instance of each lives for the container's lifetime and is shared by every consumer,
        // so event subscriptions on them accumulate across consumers.
        services.AddSingleton<IBluetoothLEScanner, BluetoothLEScanner>();
        services.AddSingleton<IBluetoothLEAdvertiser, BluetoothLEAdvertiser>();
        services.AddSingleton<IBluetoothRadio, BluetoothRadio>();
        services.AddSingleton<IActionDispatcher, ActionDispatcher>();
        services.AddSingleton<IWinTrayConnection, MockTrayConnection>();
    }
}


/// <summary>
/// Echoes each write back as a string event instead of sending it anywhere; StartAsync and
/// StopAsync do nothing.
/// </summary>
internal sealed class MockUiConnection : IPridaraConnection
{
    public event EventHandler<string>? DataReceived;
    public Task StartAsync(CancellationToken token) => Task.CompletedTask;
    public Task Write<T>(T payload, CancellationToken token)
    {
        // Raised synchronously on the caller's thread before the completed task returns; a null
        // payload, or a ToString that returns null, yields the literal NO_DATA. For example,
        // Write(42, token) raises DataReceived with "42".
        DataReceived?.Invoke(this, payload?.ToString() ?? "NO_DATA");
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken token) => Task.CompletedTask;
}

/// <summary>
/// Same echo behavior as MockUiConnection, registered for the other connection interface.
/// </summary>
internal sealed class MockMellerexConnection : IXacConnection
{
    public event EventHandler<string>? DataReceived;
    public Task StartAsync(CancellationToken token) => Task.CompletedTask;
    public Task Write<T>(T payload, CancellationToken token)
    {
        DataReceived?.Invoke(this, payload?.ToString() ?? "NO_DATA");
        return Task.CompletedTask;
    }
    public Task StopAsync(CancellationToken token) => Task.CompletedTask;
}


internal class BluetoothRadio : IBluetoothRadio
{
    public Task Disable()
    {
        throw new NotImplementedException();
    }

    public Task Enable()
    {
        throw new NotImplementedException();
    }
}

internal sealed class MockTrayConnection : IWinTrayConnection
{
    public event EventHandler<string>? DataReceived;

    public Task BeginRead(CancellationToken token)
    {
        throw new NotImplementedException();
    }

    public Task StartAsync(CancellationToken token)
    {
        throw new NotImplementedException();
    }

    public Task StopAsync(CancellationToken token)
    {
        throw new NotImplementedException();
    }

    public Task Write<T>(T payload, CancellationToken token)
    {
        throw new NotImplementedException();
    }
}

internal class BluetoothLEScanner : IBluetoothLEScanner
{
    public event EventHandler<Application.Features.FMD.AbstractionLayer.Models.Device>? DataReceived;

    public Task StartScan(string deviceID)
    {
        throw new NotImplementedException();
    }

    public Task StopScan()
    {
        throw new NotImplementedException();
    }
}

internal class BluetoothLEAdvertiser : IBluetoothLEAdvertiser
{
    public Task Start()
    {
        throw new NotImplementedException();
    }

    public Task Stop()
    {
        throw new NotImplementedException();
    }
}

internal class ActionDispatcher : IActionDispatcher
{
    public void ProcessCommand(Application.Features.FMD.Models.LostDeviceAction actions)
    {
        throw new NotImplementedException();
    }
}
