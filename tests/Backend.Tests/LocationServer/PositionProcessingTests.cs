using Backend.Tests.SelfHost;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Caching;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Generators;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventProcessing;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Core.Caching;
using Dratavo.DorriRo.LocationService.Framework.Geometry;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.LocationServer;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class PositionProcessingTests
{
    /// <summary>Position processing as AddPositionProcessing registers it; the repositories are faked by the caller.</summary>
    private static IServiceCollection PositionProcessing()
    {
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:CacheExpirationRandomOffsetSeconds"] = "1",
            ["EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:UpdateDevicePropertyIntervalSeconds"] = "60",
        }).Build();
        var services = new ServiceCollection().AddLogging().AddMetrics();
        services.AddPositionProcessing(config, new List<Action<IServiceProvider>>());
        services.AddInMemoryCache();
        services.AddSingleton(FakeOf.Create<Microsoft.Extensions.Hosting.IHostApplicationLifetime>());
        return services;
    }

    /// <summary>The filtering pipeline as AddPositionProcessing registers it, over faked repositories.</summary>
    private static (IEventHandler<DeviceArrivedEvent> Handler, List<DeviceFilteredEvent> Routed) FilterPipeline(FilterSettingsModel settings, McDeviceInfo managed = null)
    {
        var routed = new List<DeviceFilteredEvent>();
        var router = FakeOf.Create<IEventRouter<DeviceFilteredEvent>>(("Route", (_, a) => { routed.Add((DeviceFilteredEvent)a[0]); return Task.CompletedTask; }));
        var services = PositionProcessing();
        services.AddSingleton(FakeOf.Create<IFilterSettingsRepository>(
            ("GetFilterSettingsFromCache", (_, _) => Task.FromResult(settings)),
            ("GetAllowedOsIdsFromCache", (_, _) => Task.FromResult<IList<int>>(new List<int> { 3 }))));
        services.AddSingleton(FakeOf.Create<IXSightCookRepository>(
            ("GetMcDeviceByMac", (_, a) => Task.FromResult(managed != null && managed.Mac == (string)a[0] ? managed : null))));
        services.AddSingleton(FakeOf.Create<ILocationServiceClient>(
            ("GetService", (_, _) => Task.FromResult(router))));
        var provider = services.BuildServiceProvider();
        return (provider.GetRequiredService<IEventHandler<DeviceArrivedEvent>>(), routed);
    }

    private static DeviceArrivedEvent Arrived(string mac, int confidence, float rssi, DeviceTransitionType transition = DeviceTransitionType.Inside)
    {
        var device = new Device(mac, new TimedPoint2DF(new Point2DF(0.5f, 0.5f))) { ConfidenceFactor = confidence, Rssi = rssi, InternalFloorId = Guid.NewGuid() };
        return new DeviceArrivedEvent(device, DateTime.UtcNow, transition);
    }

    [Fact]
    public async Task Filter_RoutesAPassingManagedDevice_AndDropsUnmanagedLowConfidenceAndLowRssi()
    {
        var settings = new FilterSettingsModel { ConfidenceFactor = 50, Rssi = -80, ViewUnmanagedDevices = false };
        var managed = new McDeviceInfo { Mac = "aabbcc000001", DeviceId = 7, McConnectionId = 1, McDeviceId = "MC7", OsId = 3 };
        var (handler, routed) = FilterPipeline(settings, managed);

        await handler.Handle(Arrived("aabbcc000001", 60, -60), CancellationToken.None);
        await handler.Handle(Arrived("aabbcc000002", 60, -60), CancellationToken.None);
        await handler.Handle(Arrived("aabbcc000001", 40, -60), CancellationToken.None);
        await handler.Handle(Arrived("aabbcc000001", 60, -90), CancellationToken.None);

        var passed = Assert.Single(routed);
        Assert.Equal("MC7", passed.Device.McDeviceId);
        Assert.Equal(7, passed.Device.DeviceId);
    }

    [Fact]
    public async Task Filter_PassesUnmanagedDevicesWhenShown_AndExitsAlways()
    {
        var (handler, routed) = FilterPipeline(new FilterSettingsModel { ConfidenceFactor = 50, Rssi = -80, ViewUnmanagedDevices = true });

        await handler.Handle(Arrived("aabbcc000003", 60, -60), CancellationToken.None);
        await handler.Handle(Arrived("aabbcc000004", 0, -100, DeviceTransitionType.Outside), CancellationToken.None);
        await handler.Handle(Arrived("aabbcc000005", 10, -60), CancellationToken.None);

        Assert.Equal(new[] { "aabbcc000003", "aabbcc000004" }, routed.Select(e => e.Device.MacAddress));
        Assert.Equal(DeviceTransitionType.Outside, routed[1].DeviceTransitionType);
    }

    /// <summary>A generator as a vendor host derives it: the provider reports which macs it still sees.</summary>
    private sealed class VendorExitGenerator(IEventPublisher<DeviceProcessedEvent> publisher, IDevicePositionCache cache,
        IDataProviderRepository providers, ILocationRepository locations, HashSet<string> active)
        : BaseExitEventGenerator(publisher, cache, providers, locations, TimeProvider.System, NullLogger.Instance)
    {
        protected override DataProviderType ExitEventDataProviderType => DataProviderType.Juniper;

        protected override Task<Dictionary<Guid, HashSet<string>>> GetActiveMacAddresses(DataProvider dataProvider, IList<Floor> floors, DateTime cutOffTime, CancellationToken cancellationToken)
            => Task.FromResult(floors.ToDictionary(f => f.Id, _ => active));
    }

    [Fact]
    public async Task ExitGenerator_PublishesExitForStaleDevicesTheProviderNoLongerSees()
    {
        var floor = new Floor { Id = Guid.NewGuid() };
        var cache = new DevicePositionCache(NullLogger<DevicePositionCache>.Instance);
        var old = DateTimeOffset.UtcNow.AddMinutes(-10);
        cache.AddDevicePosition(new CoreDevice(new TimedPoint2DF(new Point2DF(0.1f, 0.1f), old), floor.Id, "aabbcc000010", true));
        cache.AddDevicePosition(new CoreDevice(new TimedPoint2DF(new Point2DF(0.2f, 0.2f), old), floor.Id, "aabbcc000011", true));
        cache.AddDevicePosition(new CoreDevice(new TimedPoint2DF(new Point2DF(0.3f, 0.3f), DateTimeOffset.UtcNow), floor.Id, "aabbcc000012", true));
        var published = new List<DeviceProcessedEvent>();
        var publisher = FakeOf.Create<IEventPublisher<DeviceProcessedEvent>>(("Publish", (_, a) => { published.Add((DeviceProcessedEvent)a[0]); return Task.CompletedTask; }));
        var providers = FakeOf.Create<IDataProviderRepository>(("GetByProviderType", (_, _) => Task.FromResult<IList<DataProvider>>(new List<DataProvider> { new DataProvider("p", null, DataProviderType.Juniper, "http://127.0.0.1", new()) { Id = Guid.NewGuid() } })));
        var locations = FakeOf.Create<ILocationRepository>(("GetByDataProviderId", (_, _) => Task.FromResult<IList<Floor>>(new List<Floor> { floor })));
        var generator = new VendorExitGenerator(publisher, cache, providers, locations, new HashSet<string> { "aabbcc000011" });

        await generator.GenerateAllExitEvents(60, CancellationToken.None);

        var exit = Assert.Single(published);
        Assert.Equal("aabbcc000010", exit.Device.MacAddress);
        Assert.Equal(DeviceTransitionType.Outside, exit.DeviceTransitionType);
        Assert.True(exit.IsGenerated);
        Assert.Equal(new[] { "aabbcc000011", "aabbcc000012" }, cache.GetVisibleDevices(true).Select(d => d.MacAddress).OrderBy(m => m));
    }

    [Fact]
    public void LastKnownVisiblePosition_OfAnAddressThatIsNoMac_IsNoDevice()
    {
        var cache = new DevicePositionCache(NullLogger<DevicePositionCache>.Instance);
        cache.AddDevicePosition(new CoreDevice(new TimedPoint2DF(new Point2DF(0.1f, 0.1f), DateTimeOffset.UtcNow), Guid.NewGuid(), "aabbcc000020", true));

        Assert.Equal("aabbcc000020", cache.GetLastKnownVisiblePosition("aa-bb-cc-00-00-20")?.MacAddress);
        Assert.Null(cache.GetLastKnownVisiblePosition("no-mac"));
    }

    [Fact]
    public async Task Processing_PublishesAPositionSmoothedOntoTheCachedOne_WithTheCachedOneAsPrevious()
    {
        var floor = Guid.NewGuid();
        var published = new List<DeviceProcessedEvent>();
        var services = PositionProcessing();
        services.AddSingleton(FakeOf.Create<ILocationRepository>(("Get", (_, _) => Task.FromResult(new Floor { Id = floor }))));
        services.AddSingleton(FakeOf.Create<IEventPublisher<DeviceProcessedEvent>>(("Publish", (_, a) => { published.Add((DeviceProcessedEvent)a[0]); return Task.CompletedTask; })));
        var handler = services.BuildServiceProvider().GetRequiredService<IEventHandler<DeviceFilteredEvent>>();
        var at = DateTimeOffset.UtcNow;

        // The second position lies within the default smoothing radius of the first.
        foreach (var (x, seconds) in new[] { (0.5f, 0), (0.6f, 1) })
        {
            var device = new Device("aabbcc000030", new TimedPoint2DF(new Point2DF(x, x), at.AddSeconds(seconds)), new GpsCoordinate(43.6, -79.6)) { InternalFloorId = floor };
            await handler.Handle(new DeviceFilteredEvent(device, DateTime.UtcNow, DeviceTransitionType.Unchanged), CancellationToken.None);
        }

        Assert.Equal(2, published.Count);
        Assert.Equal(new TimedPoint2DF(new Point2DF(0.5f, 0.5f), at.AddSeconds(1)), published[1].Device.Position.TimedPosition);
        Assert.Equal(new TimedPoint2DF(new Point2DF(0.5f, 0.5f), at), published[1].PreviousPosition?.Position.TimedPosition);
    }
}
