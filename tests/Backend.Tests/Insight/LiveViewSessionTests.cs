using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Net;
using System.Net.Http.Json;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Backend.Tests.FrameworkClient;
using Backend.Tests.RestApi;
using Backend.Tests.SelfHost;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Client.Models;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models.AccessControl;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.LocationService.Framework.Contracts.LiveView;
using Dratavo.DorriRo.LocationService.Framework.Contracts.MobiControl;
using Dratavo.DorriRo.LocationService.Framework.Core.Telemetry;
using Dratavo.DorriRo.Service.Contracts.Location;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds;
using Dratavo.DorriRo.Service.Insight.LiveView.Xds.MobiControl;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Hosting;
using Unity;
using Xunit;

namespace Backend.Tests.Insight;

/// <summary>
/// Live-view sessions (165) over the controller's web socket, through the service as
/// LiveViewTypeRegistration registers it. The SQL data provider, the access-control and role
/// services, the host's settings and the LANDANIX/location/MobiControl clients are fakes.
/// </summary>
public sealed class LiveViewSessionTests : IAsyncLifetime
{
    private readonly ConcurrentQueue<string> _calls = new();
    private bool _systemAdmin = true;
    private string _savedDevices = "{\"dispTopic\":[],\"devLst\":[]}";
    private readonly LocalHttpServer _towers = new(503, string.Empty);
    private IMobiControlLiveViewClient _mobiControlClient;
    private string _locationToken;
    private int _tokensIssued;
    private IHost _host;
    private WebSocket _socket;

    public async Task InitializeAsync()
    {
        var container = new UnityContainer();
        LiveViewTypeRegistration.Register(container, "Server=127.0.0.1;Database=InsightLv", "Server=127.0.0.1;Database=InsightDw");

        container.RegisterInstance(FakeOf.Create<ILiveViewDataProvider>(
            ("NewSession", (_, a) => Record($"NewSession {a[0]}", Task.FromResult((42, "{\"vId\":5,\"vName\":\"Map\"}", "{}", "{}")))),
            ("SaveSession", (_, a) => Record($"SaveSession {a[0]} {a[1]} {a[2]}", Task.FromResult((7, 5, 1)))),
            ("GetSavedSessionList", (_, _) => Task.FromResult("{\"savLst\":[{\"savId\":7,\"sName\":\"Morning\"}]}")),
            ("GetSavedSession", (_, _) => Task.FromResult(("{\"vId\":5,\"vName\":\"Map\"}", "{}", "{}"))),
            ("GetSavedSessionDeviceBulkData", (_, _) => Task.FromResult(_savedDevices)),
            ("CountDevices", (_, _) => Task.FromResult(3)),
            ("StartApiSession", (_, _) => Task.FromResult((43, "{\"devLst\":[{\"dId\":\"dev-1\"}]}"))),
            ("GetDeviceDetails", (_, _) => Task.FromResult("{}")),
            ("RenameView", (_, a) => Record($"RenameView {a[0]} {a[1]} {a[2]}", Task.CompletedTask)),
            ("CloseSession", (_, a) => Record($"CloseSession {a[0]}", Task.CompletedTask)),
            ("GetFilterInfo", (_, _) => Task.FromResult("{}")),
            ("GetMenuInfo", (_, _) => Task.FromResult("{}"))));
        container.RegisterInstance(FakeOf.Create<IAccessControlService>(
            ("IsUserSystemAdmin", (_, _) => Task.FromResult(_systemAdmin)),
            ("IsUserAllowed", (_, _) => Task.FromResult(_systemAdmin))));
        container.RegisterInstance(FakeOf.Create<IXSightRoleService>(
            ("GetResourceRolePermissions", (_, _) => Task.FromResult<IEnumerable<MobiControlConnectionRole>>([]))));
        container.RegisterInstance(FakeOf.Create<IReadOnlyHostProvider>(
            ("get_CurrentHost", (_, _) => new HostModel { HostId = 1, HostPublicId = Guid.NewGuid() })));
        container.RegisterInstance(FakeOf.Create<IConfigurationManager>(
            ("get_AppSettings", (_, _) => new NameValueCollection
            {
                ["GetTowerInfoServiceUrl"] = $"http://127.0.0.1:{_towers.Port}/tower",
                ["GetTowerInfoBulkServiceUrl"] = $"http://127.0.0.1:{_towers.Port}/tower/bulk",
                ["GetTowerInfoByIdServiceUrl"] = $"http://127.0.0.1:{_towers.Port}/tower/id",
            })));
        // The location client's request goes out, with the token its connection holds then, a moment after the call.
        var locationConnection = FakeOf.Create<Dratavo.DorriRo.Framework.Client.Connection.IConnection>(("ApplyToken", (_, a) => _locationToken = (string)a[0]));
        container.RegisterInstance(FakeOf.Create<ILocationClient>(
            ("get_Connection", (_, _) => locationConnection),
            ("GetLocations", (_, _) => Task.Delay(500).ContinueWith(_ => (object)_locationToken))));
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>(("GenerateHelpDeskToken", (_, _) => $"token-{Interlocked.Increment(ref _tokensIssued)}")));
        container.RegisterInstance(FakeOf.Create<IXdsServiceClient>());
        container.RegisterInstance(FakeOf.Create<ILandanixServiceClient>());
        container.RegisterInstance(FakeOf.Create<IPositionCoordinator>());
        container.RegisterInstance(FakeOf.Create<ITelemetryPublisher>());
        container.RegisterInstance(FakeOf.Create<IMobiControlLocationClientFactory>());
        container.RegisterInstance(FakeOf.Create<IMcConnectionsProvider>(
            ("GetLicenseAsync", (_, _) => Task.FromResult(new LicenseDetails { MCRegistrationCode = "reg-1", MCInstallationId = "inst-1" }))));
        container.RegisterInstance(FakeOf.Create<IMobiControlLiveViewClientFactory>(("CreateClient", (_, _) => Task.FromResult(_mobiControlClient))));
        container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
        container.RegisterInstance(new ClaimsIdentity());
        container.RegisterInstance(new CommTracerSettingsManager(new DebugHandler(), FakeOf.Create<ICommTracerSettingsProvider>(), DebuggableCommConnection.Server));

        _host = await LiveViewTests.StartAsync(container.Resolve<ILiveViewService>());
        _socket = await _host.GetTestServer().CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/liveview"), CancellationToken.None);
    }

    public async Task DisposeAsync()
    {
        _socket?.Abort();
        await _host.StopAsync();
        _host.Dispose();
        _towers.Dispose();
    }

    private T Record<T>(string call, T result)
    {
        _calls.Enqueue(call);
        return result;
    }

    private async Task<JsonElement> Send(string json, string type, string mode = "resp", WebSocket socket = null)
    {
        socket ??= _socket;
        await socket.SendAsync(Encoding.UTF8.GetBytes(json), WebSocketMessageType.Binary, true, CancellationToken.None);
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(5));
        var buffer = new byte[64 * 1024];
        while (true)
        {
            var received = await socket.ReceiveAsync(buffer, timeout.Token);
            var reply = JsonDocument.Parse(Encoding.UTF8.GetString(buffer, 0, received.Count)).RootElement;
            if (reply.GetProperty("typ").GetString() == type && reply.GetProperty("mode").GetString() == mode)
            {
                return reply;
            }
        }
    }

    private Task<JsonElement> Start() => Send("{\"typ\":\"Start\",\"mode\":\"req\",\"vId\":5,\"vTyp\":1}", "Start");

    [Fact]
    public async Task StartedSession_IsSavedUnderTheUsersName()
    {
        var started = await Start();
        Assert.Equal(42, started.GetProperty("sId").GetInt32());

        var saved = await Send("{\"typ\":\"SaveSess\",\"mode\":\"req\",\"sName\":\"Morning\"}", "SaveSess");

        Assert.Equal("ok", saved.GetProperty("status").GetString());
        Assert.Equal(7, saved.GetProperty("savId").GetInt32());
        Assert.Contains($"SaveSession {TestAuthenticationHandler.UserId} 42 Morning", _calls);
    }

    [Fact]
    public async Task SaveWithoutAStartedSession_AnswersNoActiveSession()
    {
        var saved = await Send("{\"typ\":\"SaveSess\",\"mode\":\"req\",\"sName\":\"Morning\"}", "SaveSess");

        Assert.Equal("No active session", saved.GetProperty("status").GetString());
        Assert.DoesNotContain(_calls, c => c.StartsWith("SaveSession"));
    }

    [Fact]
    public async Task SaveOfAnOpenedSavedSession_IsAnsweredWithoutSavingAgain()
    {
        await Send("{\"typ\":\"Start\",\"mode\":\"req\",\"sId\":7,\"state\":\"saved\",\"vTyp\":1}", "Start");

        var saved = await Send("{\"typ\":\"SaveSess\",\"mode\":\"req\",\"sName\":\"Morning\"}", "SaveSess");

        Assert.Equal("ok", saved.GetProperty("status").GetString());
        Assert.DoesNotContain(_calls, c => c.StartsWith("SaveSession"));
    }

    [Fact]
    public async Task View_IsRenamed()
    {
        var renamed = await Send("{\"typ\":\"RenameView\",\"mode\":\"req\",\"vId\":5,\"vName\":\"Evening\"}", "RenameView");

        Assert.Equal("ok", renamed.GetProperty("status").GetString());
        Assert.Contains("RenameView 5 Evening False", _calls);
    }

    [Fact]
    public async Task RenameByAUserWhoIsNoAdmin_IsRefused()
    {
        _systemAdmin = false;

        var renamed = await Send("{\"typ\":\"RenameView\",\"mode\":\"req\",\"vId\":5,\"vName\":\"Evening\"}", "RenameView");

        Assert.Equal("Unauthorized", renamed.GetProperty("status").GetString());
        Assert.DoesNotContain(_calls, c => c.StartsWith("RenameView"));
    }

    [Theory]
    [InlineData("GetFilterInfo")]
    [InlineData("GetInitInfo")]
    public async Task LocationsAskedOnTwoConnectionsAtOnce_AreEachFetchedWithTheirOwnToken(string type)
    {
        using var second = await _host.GetTestServer().CreateWebSocketClient().ConnectAsync(new Uri("ws://localhost/liveview"), CancellationToken.None);
        var request = $"{{\"typ\":\"{type}\",\"mode\":\"req\"}}";

        var replies = await Task.WhenAll(Send(request, type), Send(request, type, socket: second));

        Assert.NotEqual(replies[0].GetProperty("bldLst").GetString(), replies[1].GetProperty("bldLst").GetString());
    }

    [Fact]
    public async Task StoppedSession_IsClosedOnce()
    {
        await Start();

        var stopped = await Send("{\"typ\":\"Stop\",\"mode\":\"req\"}", "Stop");
        var stoppedAgain = await Send("{\"typ\":\"Stop\",\"mode\":\"req\"}", "Stop");

        Assert.Equal("ok", stopped.GetProperty("status").GetString());
        Assert.Equal("No active session", stoppedAgain.GetProperty("status").GetString());
        Assert.Single(_calls, "CloseSession 42");
    }

    [Fact]
    public async Task FeedOfASavedSession_ListsTheSavedDevicesBesideOneItLacks()
    {
        _savedDevices = "{\"dispTopic\":[],\"devLst\":[{\"dId\":\"dev-1\",\"dName\":\"Truck\",\"tLst\":[{\"tId\":5,\"vLst\":[{\"t\":-10,\"v\":\"on\"}]}]}]}";
        await Send("{\"typ\":\"Start\",\"mode\":\"req\",\"sId\":7,\"state\":\"saved\",\"vTyp\":1}", "Feed", "notify");

        var feed = await Send("{\"typ\":\"GetFeed\",\"mode\":\"req\",\"sId\":7,\"state\":\"saved\",\"devLst\":[{\"dId\":\"dev-1\",\"tLst\":[{\"tId\":5,\"feed\":1}]},{\"dId\":\"dev-9\",\"tLst\":[]}]}", "Feed", "notify");

        var device = Assert.Single(feed.GetProperty("devLst").EnumerateArray());
        Assert.Equal("dev-1", device.GetProperty("dId").GetString());
    }

    [Fact]
    public async Task TowerDetails_AreFoundOnceTheTowerServiceAnswersAgain()
    {
        await Send("{\"typ\":\"GetTwrDetails\",\"mode\":\"req\",\"twrId\":12}", "GetTwrDetails");
        _towers.StatusCode = 200;
        _towers.ResponseBody = "{\"twrId\":12,\"mcc\":302,\"mnc\":720,\"lac\":100,\"radio\":\"LTE\",\"cellId\":4321,\"lat\":43.6,\"lon\":-79.4}";

        var details = await Send("{\"typ\":\"GetTwrDetails\",\"mode\":\"req\",\"twrId\":12}", "GetTwrDetails");

        Assert.Equal("ok", details.GetProperty("status").GetString());
        Assert.Equal(4321, details.GetProperty("twrInfo").GetProperty("cellId").GetInt64());
    }

    [Fact]
    public async Task UnknownTower_IsAnsweredTowerNotFound()
    {
        _towers.StatusCode = 404;

        var details = await Send("{\"typ\":\"GetTwrDetails\",\"mode\":\"req\",\"twrId\":12}", "GetTwrDetails");

        Assert.Equal("Tower not found", details.GetProperty("status").GetString());
    }

    [Fact]
    public async Task TowerListWithAnEmptyEntry_KeepsTheOtherTowers()
    {
        _towers.StatusCode = 200;
        _towers.ResponseBody = "[{\"twrId\":12,\"mcc\":302,\"mnc\":720,\"lac\":100,\"radio\":\"LTE\",\"cellId\":4321,\"lat\":43.6,\"lon\":-79.4}]";
        await Start();

        var feed = await Send("{\"typ\":\"Feed\",\"mode\":\"notify\",\"sId\":42,\"style\":\"0,xdisp,dev\",\"devLst\":[{\"dId\":\"dev-1\",\"tLst\":[{\"tId\":96,\"vLst\":[{\"t\":0,\"v\":[null,{\"mcc\":302,\"mnc\":720,\"lac\":100,\"radio\":\"LTE\",\"cellId\":4321}]}]}]}]}", "Feed", "notify");

        var towers = feed.GetProperty("devLst")[0].GetProperty("tLst")[0].GetProperty("vLst")[0].GetProperty("v").GetString();
        Assert.Contains("\"twrId\":12", towers);
    }

    [Fact]
    public async Task CountQuery_IsAnsweredWithTheDeviceCount()
    {
        var response = await _host.GetTestClient().PostAsJsonAsync("/liveview", new { query = "SELECT COUNT(*) FROM deviceId = 'dev-1' WHERE relTime = '(-60, 0)'" });

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Contains("\"result\":3", await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task OnlineStatusQuery_IsAnsweredWithTheDeviceListInItsObject()
    {
        var response = await _host.GetTestClient().PostAsJsonAsync("/liveview", new { query = "SELECT battlvl,status FROM deviceId = 'dev-1' WHERE relTime = '(-60, 0)'", includeOffline = true });

        var devices = JsonDocument.Parse(await response.Content.ReadAsStringAsync()).RootElement.GetProperty("devLst");
        Assert.Equal(1, devices[0].GetProperty("devStatus").GetInt32());
    }

    [Fact]
    public async Task HistoricalLocation_FromAServerThatSendsNoTotal_IsAnsweredAfterTheLastPage()
    {
        using var server = new LocalHttpServer(200, "[{\"Latitude\":43.6,\"Longitude\":-79.6}]");
        var connection = new McConnectionModel { Id = 1, ConnectionName = "mc", AccessUrl = $"http://127.0.0.1:{server.Port}/MobiControl" };
        _mobiControlClient = new MobiControlLiveViewClient(1, new Version(2024, 1), connection.ToRestApiConfig(null), () => true, new MemoryCache(new MemoryCacheOptions()));

        var reply = await Send("{\"typ\":\"GetHistoricalLocation\",\"mode\":\"req\",\"MCId\":1,\"dId\":\"dev-1\",\"startDate\":\"2024-01-01\",\"endDate\":\"2024-01-02\"}", "GetHistoricalLocation");

        Assert.Equal("ok", reply.GetProperty("status").GetString());
        Assert.Equal(1, server.RequestCount);
        Assert.Equal(43.6, reply.GetProperty("histData")[0].GetProperty("latitude").GetDouble(), 3);
    }

    [Fact]
    public async Task OpenedSavedSession_FeedsADeviceWhoseNameHoldsQuotes()
    {
        _savedDevices = "{\"dispTopic\":[],\"devLst\":[{\"dId\":\"dev-1\",\"dName\":\"Dock \\\"A\\\"\",\"tLst\":[{\"tId\":0,\"vLst\":[{\"t\":1,\"v\":\"x\"}]}]}]}";

        var feed = await Send("{\"typ\":\"Start\",\"mode\":\"req\",\"sId\":7,\"state\":\"saved\",\"vTyp\":1}", "Feed", "notify");

        Assert.Equal("Dock \"A\"", feed.GetProperty("devLst")[0].GetProperty("dName").GetString());
    }
}
