using Backend.Tests.Rooms;
using Dratavo.DorriRo.Framework.Configuration;
using Dratavo.DorriRo.Framework.Configuration.DirectoryAccessor;
using Dratavo.DorriRo.LiveSupport.ChatService.Entities.Interfaces;
using Dratavo.DorriRo.LiveSupport.Configuration.Abstractions.Interfaces;
using Dratavo.DorriRo.LiveSupport.Integration.Xds;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Configurations;
using Dratavo.DorriRo.LiveSupport.Integration.Xds.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.LiveSupportHosts;

/// <summary>015's hosted services, built as the host builds them, over fakes.</summary>
[Collection(HostServicesCollection.Name)]
public class IntegrationXdsBackgroundServiceTests
{
    private static async Task Run(string name, Action<IServiceCollection> fakes, Func<bool> done)
    {
        var services = new ServiceCollection().AddLogging();
        fakes(services);
        await using var provider = services.BuildServiceProvider();
        var type = typeof(Startup).Assembly.GetType("Dratavo.DorriRo.LiveSupport.Integration.Xds.Services." + name, true);

        await HostBackgroundServiceTests.RunUntil((IHostedService)ActivatorUtilities.CreateInstance(provider, type), done);
    }

    [Fact]
    public async Task MaintenanceRunsAtTheScheduledTimeAndThenCleansTheChatAttachments()
    {
        var maintenance = Fake<IMaintenanceService>.Create();
        var schedule = new MaintenanceConfiguration { ScheduledRunTime = DateTime.UtcNow.TimeOfDay + TimeSpan.FromMilliseconds(200) };
        maintenance.On[nameof(IMaintenanceService.GetConfigurations)] = _ => Task.FromResult(schedule);
        maintenance.On[nameof(IMaintenanceService.RunMaintenance)] = _ => Task.FromResult(true);
        var messages = Fake<IMessageService>.Create();
        var folders = Fake<IDirectoryAccessorService>.Create();
        var storage = new AttachmentServiceConfig { StorageFolder = "%HOME%" };
        folders.On[nameof(IDirectoryAccessorService.GetAttachmentServiceConfig)] = _ => storage;

        await Run("MaintenanceBackgroundService", s => s.AddSingleton(maintenance.Object).AddSingleton(messages.Object).AddSingleton(folders.Object),
            () => messages.Calls.Count > 0);

        // The first run (a timer that fires a little early can start a second one at once).
        Assert.Same(schedule, maintenance.CallsTo(nameof(IMaintenanceService.RunMaintenance))[0][0]);
        Assert.Equal(Environment.ExpandEnvironmentVariables(storage.ChatStorageFolder),
            messages.CallsTo(nameof(IMessageService.CleanupAttachmentFiles))[0][0]);
    }

    [Fact]
    public async Task MaintenanceWithoutItsConfigurationIsNotScheduled()
    {
        var maintenance = Fake<IMaintenanceService>.Create();
        maintenance.On[nameof(IMaintenanceService.GetConfigurations)] = _ => Task.FromException<MaintenanceConfiguration>(new InvalidOperationException("no database"));

        await Run("MaintenanceBackgroundService", s => s.AddSingleton(maintenance.Object).AddSingleton(Fake<IMessageService>.Create().Object)
            .AddSingleton(Fake<IDirectoryAccessorService>.Create().Object), () => false);

        Assert.Empty(maintenance.CallsTo(nameof(IMaintenanceService.RunMaintenance)));
    }

    [Fact]
    public async Task ChatConfigurationRefreshesTheDeviceAttachmentSettingsOnStart()
    {
        var configuration = Fake<IConfigurationService>.Create();

        await Run("ChatConfigurationBackgroundService", s => s.AddSingleton(configuration.Object),
            () => configuration.Calls.Count > 0);

        Assert.Single(configuration.CallsTo(nameof(IConfigurationService.RefreshDeviceAttachmentsConfig)));
    }
}
