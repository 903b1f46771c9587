using System.Text.Json;
using System.Text.Json.Nodes;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.RawData;
using Dratavo.DorriRo.LocationService.Database.Access.ServiceHealth;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.FindDevice;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Positions;
using Dratavo.DorriRo.LocationService.Integration.AgentService;
using Dratavo.DorriRo.LocationService.Integration.AgentService.FindDevice;
using Dratavo.DorriRo.LocationService.Integration.AgentService.LiveView;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using NetTopologySuite.Geometries;
using Xunit;

namespace Backend.Tests.LocationAgentService;

/// <summary>
/// The live-view and find-device inspectors as the Ida server registers them (AddLocationInspectors);
/// the location server (through ILocationServiceClient) and the SQL Server repositories are fakes.
/// </summary>
[Collection(Backend.Tests.Location.CachingCollection.Name)]
public class LocationInspectorTests
{
    private static readonly Guid FloorId = Guid.Parse("0f0f0f0f-0000-0000-0000-000000000001");
    private static readonly Guid OtherFloorId = Guid.Parse("0f0f0f0f-0000-0000-0000-000000000002");
    private static readonly DateTime Now = DateTime.UtcNow;

    private static IConfiguration Config(string connectionString = "Server=127.0.0.1;Database=none") =>
        new ConfigurationBuilder().AddInMemoryCollection(new Dictionary<string, string>
        {
            ["ConnectionStrings:LocationService"] = connectionString,
            ["landanix_instance_id"] = "7",
        }).Build();

    private static ServiceProvider Build(params object[] fakes)
    {
        var config = Config();
        var services = new ServiceCollection().AddLogging();
        services.AddSingleton(config);
        services.AddLocationInspectors(config);
        // SQL Server stand-ins; a test's own fakes are added after and win.
        services.AddSingleton(FakeOf.Create<IXSightCookRepository>());
        services.AddSingleton(FakeOf.Create<IRawPositionRepository>());
        services.AddSingleton(FakeOf.Create<IServiceInstanceRepository>());
        foreach (var fake in fakes)
        {
            services.AddSingleton(fake.GetType().GetInterfaces()[0], fake);
        }
        return services.BuildServiceProvider();
    }

    // The location server as seen through the client: each GetService<T> answers the given service of type T.
    private static ILocationServiceClient Client(object[] remote, Action<EventHandler<bool>> subscribed = null, Func<bool> connected = null) => FakeOf.Create<ILocationServiceClient>(
        ("GetService", (m, _) => typeof(Task).GetMethod(nameof(Task.FromResult)).MakeGenericMethod(m.GetGenericArguments()[0])
            .Invoke(null, [remote.FirstOrDefault(m.GetGenericArguments()[0].IsInstanceOfType)])),
        ("get_ClientId", (_, _) => new LocationServiceClientId(Guid.NewGuid(), ServerType.Landanix, 7)),
        ("get_IsConnected", (_, _) => connected?.Invoke() ?? true),
        ("add_OnServiceConnectionChanged", (_, a) => { subscribed?.Invoke((EventHandler<bool>)a[0]); return null; }));

    private static ILiveViewSessionTracker Tracker(params LiveViewIndoorPosition[] positions) => FakeOf.Create<ILiveViewSessionTracker>(
        ("StartSession", (_, _) => Task.FromResult(LiveViewStartSessionResult.CreateSuccess(positions))),
        ("StopSession", (_, _) => Task.FromResult(new LocationServiceResult())));

    private static LiveViewIndoorPosition Position(string device, Guid floor, DateTime at, bool tracked = true) =>
        new(device, at, 43.6, -79.6, tracked, 11, 2, floor, DataProviderType.MobiControl);

    private sealed class Session : ILiveViewSession
    {
        public List<(string Payload, string To)> Sent { get; } = [];
        public int SessionId => 5;
        public Task ForwardToDevices(string payload, IReadOnlyCollection<string> deviceIds) { Sent.Add((payload, string.Join(",", deviceIds))); return Task.CompletedTask; }
        public Task SendToXds(string payload) { Sent.Add((payload, "xds")); return Task.CompletedTask; }
        public IReadOnlyCollection<string> GetDeviceIds() => ["mc-1", "mc-2"];
    }

    private static JsonElement Json(string json) => JsonDocument.Parse(json).RootElement;

    private static JsonElement FloorFilter => Json($$"""{"flt":[{"field":"indoorLocation","value":"{{FloorId}}"}]}""");

    private static JsonElement Device(string id, string extraTopics = "", string window = "") =>
        Json($$"""[{"dId":"{{id}}"{{window}},"tLst":[{"tId":0,"vLst":[{"t":0,"v":"1.5,2.5"}]}{{extraTopics}}]}]""");

    private static async Task<(ILiveViewInspector Inspector, Session Session)> StartOnFloor(ServiceProvider provider)
    {
        var inspector = provider.GetRequiredService<ILiveViewInspector>();
        var session = new Session();
        Assert.Equal(["mc-1"], await inspector.StartSession(session, FloorFilter, ["mc-1", "mc-2"]));
        return (inspector, session);
    }

    [Fact]
    public async Task Without_a_location_service_database_live_view_messages_stay_unchanged_and_find_device_is_not_offered()
    {
        var services = new ServiceCollection().AddLogging();
        services.AddLocationInspectors(Config(connectionString: null));
        await using var provider = services.BuildServiceProvider();

        var inspector = provider.GetRequiredService<ILiveViewInspector>();
        Assert.Equal(["mc-1"], await inspector.StartSession(new Session(), FloorFilter, ["mc-1"]));
        Assert.Equal(InspectionAction.KeepUnchanged, (await inspector.Inspect("Feed", "0,disp,dev", Device("mc-1"))).Action);
        Assert.Null(provider.GetService<IFindDeviceInspector>());
    }

    [Fact]
    public async Task The_inspector_reports_the_server_as_this_Ida_instance_to_the_location_server()
    {
        await using var provider = Build();

        var client = provider.GetRequiredService<ILocationServiceClient>();

        Assert.Equal((ServerType.Landanix, 7), (client.ClientId.HostingServerType, client.ClientId.HostingServerId));
    }

    [Fact]
    public async Task A_floor_session_keeps_devices_on_the_floor_replaces_their_location_and_suppresses_the_others()
    {
        await using var provider = Build(Client([Tracker(Position("mc-1", FloorId, Now.AddSeconds(-10)))]));
        var (inspector, _) = await StartOnFloor(provider);

        var onFloor = await inspector.Inspect("Feed", "0,disp,dev", Device("mc-1"));
        var offFloor = await inspector.Inspect("Feed", "0,disp,dev", Device("mc-2"));
        // Significant-change messages lose the location topic; with nothing else left they are dropped.
        var significant = await inspector.Inspect("Feed", "0,sdisp,dev", Device("mc-1", """,{"tId":5,"vLst":[{"t":0,"v":"80"}]}"""));
        var onlyLocation = await inspector.Inspect("Feed", "0,sdisp,dev", Device("mc-1"));

        Assert.Equal(InspectionAction.Update, onFloor.Action);
        var value = ((JsonNode)onFloor.DeviceList)[0]["tLst"][0]["vLst"].AsArray().Single();
        Assert.Equal(("43.6,-79.6", FloorId), (value["v"].GetValue<string>(), value["ls"].GetValue<Guid>()));
        Assert.Equal(InspectionAction.Suppress, offFloor.Action);
        Assert.Equal(InspectionAction.Update, significant.Action);
        Assert.Equal(5, ((JsonNode)significant.DeviceList)[0]["tLst"].AsArray().Single()["tId"].GetValue<int>());
        Assert.Equal(InspectionAction.Suppress, onlyLocation.Action);
    }

    [Fact]
    public async Task Position_updates_pause_a_device_leaving_the_floor_resume_it_on_return_and_ignore_stale_ones()
    {
        await using var provider = Build(Client([Tracker(Position("mc-1", FloorId, Now.AddSeconds(-10)))]));
        var (inspector, _) = await StartOnFloor(provider);
        // A current feed from the device marks it active, so later updates reach the console.
        await inspector.Inspect("Feed", "0,disp,dev", Device("mc-1"));

        var left = inspector.ProcessUpdate(Position("mc-1", OtherFloorId, Now.AddSeconds(-5)));
        var stale = inspector.ProcessUpdate(Position("mc-1", FloorId, Now.AddSeconds(-8)));
        var back = inspector.ProcessUpdate(Position("mc-1", FloorId, Now));

        Assert.Contains("\"typ\":\"Pause\"", left.DevicePayload);
        Assert.Contains($"\"err\":20,\"ls\":\"{FloorId}\"", left.XdsPayload);
        Assert.Equal(new UpdateResult(null, null, true), stale);
        Assert.Contains("\"typ\":\"Resume\"", back.DevicePayload);
        Assert.Null(back.XdsPayload);
    }

    [Fact]
    public async Task Losing_the_location_server_pauses_devices_on_the_floor_and_reports_error_201_for_this_instance()
    {
        EventHandler<bool> connectionChanged = null;
        var connected = true;
        await using var provider = Build(Client([Tracker(Position("mc-1", FloorId, Now.AddSeconds(-10)))], h => connectionChanged = h, () => connected));
        var (_, session) = await StartOnFloor(provider);

        connected = false;
        connectionChanged(null, false);

        Assert.Equal(3, session.Sent.Count);
        Assert.Equal("mc-1", session.Sent[0].To);
        Assert.Contains("\"typ\":\"Pause\"", session.Sent[0].Payload);
        Assert.Contains($"\"err\":20,\"ls\":\"{FloorId}\"", session.Sent[1].Payload);
        Assert.Contains("\"errCod\":201,\"errSvrTyp\":\"LANDANIX\",\"errSvrId\":\"7\"", session.Sent[2].Payload);
    }

    [Fact]
    public async Task History_views_take_stored_positions_and_insert_an_exit_where_the_location_service_went_offline()
    {
        var outage = new ServiceInstanceHistory { IsOnline = false, ValidFrom = Now.AddMinutes(-5), ValidTo = Now.AddMinutes(-4) };
        await using var provider = Build(
            Client([Tracker(Position("mc-1", FloorId, Now.AddSeconds(-10)))]),
            FakeOf.Create<IRawPositionRepository>(("GetRawData", (_, a) => Task.FromResult<ICollection<RawManagedDeviceData>>(
            [
                new RawManagedDeviceData { FloorId = FloorId, TimeStamp = Now.AddMinutes(-8), Latitude = 1, Longitude = 2 },
                new RawManagedDeviceData { FloorId = FloorId, TimeStamp = Now.AddMinutes(-2), Latitude = 3, Longitude = 4 },
            ]))),
            FakeOf.Create<IServiceInstanceRepository>(("GetHistory", (_, _) => Task.FromResult<IList<ServiceInstanceHistory>>([outage]))));
        var (inspector, _) = await StartOnFloor(provider);

        var result = await inspector.Inspect("Feed", "-60,disp,dev", Device("mc-1", window: ",\"wSiz\":10"));

        Assert.Equal(InspectionAction.Update, result.Action);
        var values = ((JsonNode)result.DeviceList)[0]["tLst"][0]["vLst"].AsArray();
        Assert.Equal(["1,2", "err", "3,4"], values.Select(v => v["v"]?.GetValue<string>() ?? "err"));
        Assert.InRange(values[1]["t"].GetValue<int>(), -330, -290);
    }

    private static Floor HomeFloor => new()
    {
        Id = FloorId, Name = "2F", FloorLevel = 2, Building = new Building { Name = "HQ", Address = "1 Main St" },
        GeoLocationPoint1 = new Point(-79.6, 43.6), GeoLocationPoint2 = new Point(-79.5, 43.7),
        GeometryPoint1 = new Point(0, 0), GeometryPoint2 = new Point(100, 100),
    };

    private static ServiceProvider FindDeviceHost(Action<EventHandler<bool>> subscribed, IFindDeviceIndoorService floorChanges = null, params IndoorPosition[] positions) => Build(
        Client([FakeOf.Create<IIndoorPositionProvider>(
            ("GetDevicePositions", (_, _) => Task.FromResult<IReadOnlyList<IndoorPosition>>(positions)),
            ("UpdateDeviceCache", (_, _) => Task.FromResult<IReadOnlyList<IndoorPosition>>(positions)))], subscribed),
        FakeOf.Create<ILocationRepository>(
            ("Get", (_, a) => Task.FromResult((Guid)a[0] == FloorId ? HomeFloor : null)),
            ("GetAll", (_, _) => Task.FromResult<IList<Floor>>([HomeFloor]))),
        floorChanges ?? FakeOf.Create<IFindDeviceIndoorService>(),
        FakeOf.Create<IXSightCookRepository>(("GetFindProfileDeviceIds", (_, a) => Task.FromResult<IReadOnlyList<string>>([$"find-of-{a[0]}"]))));

    private static IndoorPosition Indoor(string device) => new(Now, 43.65, -79.55, 11, 2, device, FloorId, DataProviderType.MobiControl);

    [Fact]
    public async Task A_find_feed_gets_the_indoor_position_its_floor_and_whether_that_is_the_home_floor()
    {
        await using var provider = FindDeviceHost(_ => { }, null, Indoor("mc-1"));
        var inspector = provider.GetRequiredService<IFindDeviceInspector>();

        var home = JsonNode.Parse(await inspector.InspectFindFeed("""{"findfeed":{"typ":"FindFeed","dId":"mc-1","loc":"0,0"}}""", "hq", "2f"))["findfeed"];
        var away = JsonNode.Parse(await inspector.InspectFindFeed("""{"findfeed":{"typ":"FindFeed","dId":"mc-1"}}""", "Annex", ""))["findfeed"];
        var noHome = JsonNode.Parse(await inspector.InspectFindFeed("""{"findfeed":{"typ":"FindFeed","dId":"mc-1"}}""", "", ""))["findfeed"];

        Assert.Equal(("43.65,-79.55", FloorId, 1), (home["loc"].GetValue<string>(), home["flId"].GetValue<Guid>(), home["isHome"].GetValue<int>()));
        Assert.Equal(0, away["isHome"].GetValue<int>());
        Assert.Equal(2, noHome["isHome"].GetValue<int>());
        Assert.Equal("not json", await inspector.InspectFindFeed("not json", "HQ", ""));
    }

    [Fact]
    public async Task A_find_feed_whose_location_is_null_gets_the_indoor_position()
    {
        await using var provider = FindDeviceHost(_ => { }, null, Indoor("mc-1"));
        var inspector = provider.GetRequiredService<IFindDeviceInspector>();

        var feed = JsonNode.Parse(await inspector.InspectFindFeed("""{"findfeed":{"typ":"FindFeed","dId":"mc-1","loc":null}}""", "hq", "2f"))["findfeed"];

        Assert.Equal(("43.65,-79.55", FloorId), (feed["loc"].GetValue<string>(), feed["flId"].GetValue<Guid>()));
    }

    [Fact]
    public async Task A_track_start_response_gets_the_floor_with_its_closed_geojson_outline()
    {
        await using var provider = FindDeviceHost(_ => { }, null, Indoor("mc-1"));
        var inspector = provider.GetRequiredService<IFindDeviceInspector>();

        var response = JsonNode.Parse(await inspector.EnrichTrackStartResponse("""{"typ":"TrkStart","mode":"resp","hdId":"mc-1","dev":{}}"""));

        var floor = response["dev"]["floor"];
        Assert.Equal(("2F", "1 Main St", "Polygon"), (floor["flName"].GetValue<string>(), floor["addr"].GetValue<string>(), floor["geoLoc"]["type"].GetValue<string>()));
        var ring = floor["geoLoc"]["coordinates"][0].AsArray();
        Assert.Equal(5, ring.Count);
        Assert.Equal([-79.6, 43.6], ring[0].AsArray().Select(c => c.GetValue<double>()));
        Assert.Equal(ring[0].ToJsonString(), ring[4].ToJsonString());
        Assert.Equal("43.65,-79.55", response["dev"]["loc"].GetValue<string>());
    }

    [Fact]
    public async Task Find_start_data_marks_tracked_devices_and_fills_home_boundaries_and_a_count_mismatch_tracks_none()
    {
        await using var provider = FindDeviceHost(_ => { }, null, Indoor("mc-1"), null);
        var inspector = provider.GetRequiredService<IFindDeviceInspector>();
        FindStartData[] data = [new("mc-1", new LocationBoundary("HQ", "2F")), new("mc-2", new LocationBoundary("", ""))];
        FindStartData[] single = [new("mc-1", new LocationBoundary("", ""))];

        await inspector.FillFindStartData(data, updateLandanixReference: true);
        await inspector.FillFindStartData(single);

        Assert.Equal([true, false], data.Select(d => d.IsTracked.Value));
        Assert.Equal(5, data[0].HomeLocation.Boundaries.Single()[0].Length);
        Assert.Empty(data[1].HomeLocation.Boundaries);
        Assert.False(single[0].IsTracked);
    }

    [Fact]
    public async Task Losing_the_location_server_reports_this_servers_find_profile_devices_as_off_floor()
    {
        EventHandler<bool> connectionChanged = null;
        var changes = new List<(string, Guid)>();
        var floorChanges = FakeOf.Create<IFindDeviceIndoorService>(("DeviceFloorChanged", (_, a) =>
        {
            changes.Add((string.Join(",", (IReadOnlyList<string>)a[0]), (Guid)a[1]));
            return Task.CompletedTask;
        }));
        await using var provider = FindDeviceHost(h => connectionChanged = h, floorChanges);
        provider.GetRequiredService<IFindDeviceInspector>();

        connectionChanged(null, true);
        connectionChanged(null, false);

        Assert.Equal([("find-of-7", Guid.Empty)], changes);
    }
}
