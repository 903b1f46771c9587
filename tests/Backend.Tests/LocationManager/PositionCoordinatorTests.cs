using System.Security.Principal;
using System.Text.Json;
using Xunit;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.LocationService.Database.Access.DataWarehouse;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Integration.ManagementService;

namespace Backend.Tests.LocationManager;

[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class PositionCoordinatorTests
{
    [Fact]
    public async Task StartSession_TracksTheSessionOnTheLocationServer_AndAsksTheDeviceServerForDevicesWithoutAPosition()
    {
        var floor = Guid.NewGuid();
        var clientId = new LocationServiceClientId(Guid.NewGuid(), ServerType.Xds, 4);
        LiveViewLocationFilter tracked = null;
        var tracker = FakeOf.Create<ILiveViewSessionTracker>(("StartSession", (_, a) =>
        {
            tracked = (LiveViewLocationFilter)a[0];
            return Task.FromResult(LiveViewStartSessionResult.CreateSuccess(
                [new LiveViewIndoorPosition("mc-1", DateTime.UtcNow, 43.6, -79.6, true, 5, 1, floor, DataProviderType.Cisco)]));
        }));
        var located = new List<(string[] Devices, int? Session)>();
        var mcClient = FakeOf.Create<IMobiControlLocationClient>(("Locate", (_, a) => { located.Add((((IEnumerable<string>)a[0]).ToArray(), (int?)a[1])); return Task.CompletedTask; }));

        // The API's wiring (AddIndoorLocation), with the location server, the device server and the databases faked.
        var config = new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string> { ["PositionCoordinator:ConnectionTimeoutSeconds"] = "30" }).Build();
        var services = new ServiceCollection().AddLogging();
        services.AddIndoorLocation(config);
        services.AddSingleton(FakeOf.Create<ILocationServiceClient>(
            ("GetService", (_, _) => Task.FromResult(tracker)),
            ("get_ClientId", (_, _) => clientId),
            ("get_IsConnected", (_, _) => true)));
        services.AddSingleton(FakeOf.Create<IMobiControlLocationClientFactory>(("CreateClient", (_, _) => Task.FromResult(mcClient))));
        services.AddSingleton(FakeOf.Create<ILiveViewSessionStorage>());
        services.AddSingleton(FakeOf.Create<ILastKnownPositionRepository>());
        services.AddSingleton(FakeOf.Create<ILiveViewPositionRepository>());
        services.AddSingleton(FakeOf.Create<IRawPositionRepository>());
        await using var provider = services.BuildServiceProvider();
        var coordinator = provider.GetRequiredService<IPositionCoordinator>();

        var filter = JsonDocument.Parse($$"""{"flt":[{"field":"indoorLocation","value":"{{floor}}"}]}""").RootElement;
        var devices = JsonDocument.Parse("""{"offDevLst":[{"dId":"mc-1"},{"dId":"mc-2"}]}""").RootElement;
        var payloads = (await coordinator.StartSession(3, 7, filter, devices, new GenericIdentity("admin"))).ToList();

        Assert.Equal((7, floor, clientId), (tracked.SessionId, tracked.FloorId, tracked.ClientId));
        Assert.Equal(["mc-1", "mc-2"], tracked.DeviceIds);
        var payload = Assert.Single(payloads);
        Assert.Contains("mc-1", payload);
        Assert.Contains("43.6,-79.6", payload);
        var locate = Assert.Single(located);
        Assert.Equal(["mc-2"], locate.Devices);
        Assert.Equal(7, locate.Session);
    }

    private sealed class FixedTime(DateTimeOffset now) : TimeProvider
    {
        public override DateTimeOffset GetUtcNow() => now;
    }

    [Fact]
    public async Task ProcessTimeSlice_ReadsUpToTheInjectedTimePlusTheSlice_AndSkipsRowsWithoutDeviceId()
    {
        var now = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        DateTime? readTo = null;
        var sent = 0;
        var services = new ServiceCollection().AddLogging();
        services.AddIndoorLocation(new ConfigurationBuilder().Build());
        services.AddSingleton<TimeProvider>(new FixedTime(now));
        services.AddSingleton(FakeOf.Create<ILocationServiceClient>());
        services.AddSingleton(FakeOf.Create<IMobiControlLocationClientFactory>());
        services.AddSingleton(FakeOf.Create<ILiveViewSessionStorage>(("Send", (_, _) => sent++)));
        services.AddSingleton(FakeOf.Create<ILastKnownPositionRepository>());
        services.AddSingleton(FakeOf.Create<ILiveViewPositionRepository>(("GetOfflinePositionData", (_, a) =>
        {
            readTo = (DateTime)a[1];
            return Task.FromResult<IReadOnlyCollection<OfflineDevicePositionData>>([new() { McDeviceId = null, TimeStamp = now, Latitude = 1, Longitude = 1 }, new() { McDeviceId = "mc-1", TimeStamp = now, Latitude = 1, Longitude = 1 }]);
        })));
        services.AddSingleton(FakeOf.Create<IRawPositionRepository>(("GetOfflineRawData", (_, _) => Task.FromResult<ICollection<RawManagedDeviceData>>([]))));
        await using var provider = services.BuildServiceProvider();

        await provider.GetRequiredService<IPositionCoordinator>().ProcessTimeSlice(3, 7, 30);

        Assert.Equal(now.AddSeconds(30), readTo);
        Assert.Equal(1, sent);
    }

    [Fact]
    public async Task GetOfflinePositions_KeepsADeviceNameWithQuotesReadableInTheSavedSessionPayload()
    {
        var at = new DateTime(2026, 1, 1, 12, 0, 0, DateTimeKind.Utc);
        var services = new ServiceCollection().AddLogging();
        services.AddIndoorLocation(new ConfigurationBuilder().Build());
        services.AddSingleton(FakeOf.Create<ILocationServiceClient>());
        services.AddSingleton(FakeOf.Create<IMobiControlLocationClientFactory>());
        services.AddSingleton(FakeOf.Create<ILiveViewSessionStorage>());
        services.AddSingleton(FakeOf.Create<ILastKnownPositionRepository>());
        services.AddSingleton(FakeOf.Create<ILiveViewPositionRepository>(("GetOfflinePositionData", (_, _) =>
            Task.FromResult<IReadOnlyCollection<OfflineDevicePositionData>>([new() { McDeviceId = "mc-1", DeviceName = "Anna's \"field\" tablet", TimeStamp = at, Latitude = 1, Longitude = 1 }]))));
        services.AddSingleton(FakeOf.Create<IRawPositionRepository>(("GetBulkOfflineRawData", (_, _) => Task.FromResult<ICollection<RawManagedDeviceData>>([]))));
        await using var provider = services.BuildServiceProvider();

        var payload = Assert.Single(await provider.GetRequiredService<IPositionCoordinator>().GetOfflinePositions(3, 7, at.AddHours(-1), at));

        Assert.Equal("Anna's \"field\" tablet", JsonDocument.Parse(payload).RootElement.GetProperty("dName").GetString());
    }
}
