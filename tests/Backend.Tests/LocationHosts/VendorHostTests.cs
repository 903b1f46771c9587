using System.Net;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Channels;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Extreme.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.Juniper.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.MobiControl.Position;
using Dratavo.DorriRo.LocationService.DataAdapters.PositionProcessing.Devices;
using Dratavo.DorriRo.LocationService.Database.Access.DataProviders;
using Dratavo.DorriRo.LocationService.Database.Access.DeviceInfo;
using Dratavo.DorriRo.LocationService.Database.Access.Locations;
using Dratavo.DorriRo.LocationService.Database.Access.Settings;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Comm;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.DeviceInfo;
using Dratavo.DorriRo.LocationService.Framework.Contracts.EventRouting;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Locations;
using Dratavo.DorriRo.LocationService.Hosting.Windows;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Xunit;

namespace Backend.Tests.LocationHosts;

/// <summary>
/// The location server's main host and vendor hosts as Program builds them (087 LocationHostBuilder and the
/// vendor host builders, settings files from 087_Windows), over faked repositories; only the arrived-event
/// queue runs, since the rest of the main host's start needs SQL Server.
/// </summary>
[Collection(Name)]
public class VendorHostTests : IDisposable
{
    internal const string Name = "Location program hosts";

    // The program's builders add comm handlers to a process-wide list that LocationServer registers on start;
    // it is put back after each test so that a comm server started by another test sees only its own.
    private static readonly IList<Action<IServiceProvider>> CommRegistrations = (IList<Action<IServiceProvider>>)typeof(Dratavo.DorriRo.LocationService.Hosting.Server.ServerDependencies)
        .GetField("CommRegistrations", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static)!.GetValue(null);
    private readonly int _registrations = CommRegistrations.Count;

    public void Dispose()
    {
        while (CommRegistrations.Count > _registrations) CommRegistrations.RemoveAt(CommRegistrations.Count - 1);
    }

    private const string Login = "ingress";
    private const string Password = "secret";
    private static readonly string[] Args =
    [
        "--EventProcessingSettings:DeviceArrivedEvent:FilteringPipelineCachingConfig:CacheExpirationRandomOffsetSeconds=1",
        // Data access objects are built from these, never opened: the repositories they serve are faked.
        "--ConnectionStrings:LocationService=Server=127.0.0.1;Database=none;Connect Timeout=1",
        "--ConnectionStrings:InsightCookDatabaseConnection=Server=127.0.0.1;Database=none;Connect Timeout=1",
        "--ConnectionStrings:SystemDatabaseConnection=Server=127.0.0.1;Database=none;Connect Timeout=1",
    ];

    private static readonly Guid ProviderId = Guid.NewGuid();
    private static readonly Guid FloorId = Guid.NewGuid();
    private static readonly Guid InstallationId = Guid.NewGuid();
    private readonly List<DeviceFilteredEvent> _routed = [];

    /// <summary>The main host with the arrived-event queue processor started; filtered events go to a router fake.</summary>
    private async Task<IHost> StartMainHost()
    {
        var router = FakeOf.Create<IEventRouter<DeviceFilteredEvent>>(("Route", (_, a) => { lock (_routed) _routed.Add((DeviceFilteredEvent)a[0]); return Task.CompletedTask; }));
        var host = LocationHostBuilder.Create(Args).ConfigureServices(services =>
        {
            services.AddSingleton(FakeOf.Create<ILocationServiceClient>(("GetService", (_, _) => Task.FromResult(router))));
            services.AddSingleton(FakeOf.Create<IFilterSettingsRepository>(
                ("GetFilterSettingsFromCache", (_, _) => Task.FromResult(new FilterSettingsModel { ConfidenceFactor = 0, Rssi = -120, ViewUnmanagedDevices = true })),
                ("GetAllowedOsIdsFromCache", (_, _) => Task.FromResult<IList<int>>(new List<int>()))));
            services.AddSingleton(FakeOf.Create<IXSightCookRepository>(
                ("GetMcDeviceByDeviceId", (_, a) => Task.FromResult((int)a[0] == 7 ? new McDeviceInfo { Mac = "aabbcc000007", DeviceId = 7, McConnectionId = 1, McDeviceId = "MC7", OsId = 3 } : new McDeviceInfo()))));
        }).Build();
        var queue = host.Services.GetServices<IHostedService>()
            .Single(s => s.GetType().Name.StartsWith("QueueProcessor") && s.GetType().GetGenericArguments()[0] == typeof(DeviceArrivedEvent));
        await queue.StartAsync(CancellationToken.None);
        return host;
    }

    /// <summary>A vendor host as its builder creates it, on a test server, with its hosted loops left out.</summary>
    private static async Task<IHost> StartVendorHost(IHostBuilder builder, DataProviderType type, params DataProviderCredential[] stored)
    {
        // The first credential is the ingress login; all are keyed by their own type, as the repository loads them.
        stored = stored.Length > 0 ? stored : [new DataProviderCredential(CredentialType.Basic_Auth, Login, Password)];
        var credentials = stored.ToDictionary(c => c.CredentialType);
        var login = stored[0].Key;
        var provider = new DataProvider("p", null, type, "http://127.0.0.1", credentials) { Id = ProviderId };
        var host = builder.ConfigureWebHost(web => web.UseTestServer()).ConfigureServices(services =>
        {
            foreach (var loop in services.Where(d => d.ServiceType == typeof(IHostedService) && d.ImplementationType?.Name != "GenericWebHostService").ToList())
                services.Remove(loop);
            services.AddSingleton(FakeOf.Create<IDataProviderRepository>(
                ("GetByIngressUserName", (_, a) => Task.FromResult((string)a[0] == login ? provider : null))));
            services.AddSingleton(FakeOf.Create<ILocationRepository>(
                ("GetByDataProviderId", (_, _) => Task.FromResult<IList<Floor>>(new List<Floor> { new() { Id = FloorId, FloorReference = new FloorReference { IncomingId = "site|floor" } } }))));
            services.AddSingleton(FakeOf.Create<IXSightCookRepository>(
                ("GetMcConnectionIdByMcInstallationId", (_, a) => Task.FromResult<int?>((Guid)a[0] == InstallationId ? 1 : null))));
        }).Build();
        await host.StartAsync();
        return host;
    }

    private async Task<DeviceFilteredEvent> Routed()
    {
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        while (true)
        {
            lock (_routed)
                if (_routed.Count > 0) return _routed[0];
            await Task.Delay(20, cts.Token);
        }
    }

    private static AuthenticationHeaderValue Basic(string login, string password) =>
        new("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes($"{login}:{password}")));

    [Fact]
    public async Task Program_builds_the_main_host_and_every_vendor_host()
    {
        using var main = LocationHostBuilder.Build(Args);
        using var mobiControl = MobiControlHostBuilder.Create(Args, main.Services)?.Build();
        using var cisco = CiscoSpacesHostBuilder.Create(Args, main.Services)?.Build();
        using var extreme = ExtremeHostBuilder.Create(Args, main.Services)?.Build();
        using var juniper = JuniperHostBuilder.Create(Args, main.Services)?.Build();
        using var aruba = ArubaHostBuilder.Build(Args, main.Services);

        Assert.All(new IHost[] { mobiControl, cisco, extreme, juniper, aruba }, Assert.NotNull);
    }

    [Fact]
    public async Task MobiControl_position_is_published_as_a_processed_event_and_a_bad_credential_is_refused()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(MobiControlHostBuilder.Create(Args, main.Services), DataProviderType.MobiControl,
            new DataProviderCredential(CredentialType.Basic_Auth, InstallationId.ToString(), Password));
        var client = vendor.GetTestClient();
        var body = $$"""[{"deviceId":7,"latitude":45.5,"longitude":-73.6,"collectionTimestamp":"{{DateTime.UtcNow.AddSeconds(-5):O}}"}]""";

        client.DefaultRequestHeaders.Authorization = Basic(InstallationId.ToString(), "wrong");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("/", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);

        client.DefaultRequestHeaders.Authorization = Basic(InstallationId.ToString(), Password);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);

        var processed = main.Services.GetRequiredService<ChannelReader<DeviceProcessedEvent>>();
        Assert.True(processed.TryRead(out var published));
        Assert.Equal("aabbcc000007", published.Device.MacAddress);
        Assert.Equal("MC7", published.Device.McDeviceId);
        Assert.Equal(DataProviderType.MobiControl, published.Device.DataProviderType);
    }

    [Fact]
    public async Task Juniper_signed_position_passes_the_filter_and_a_bad_signature_is_refused()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(JuniperHostBuilder.Create(Args, main.Services), DataProviderType.Juniper,
            new DataProviderCredential(CredentialType.Juniper, Login, Password), new DataProviderCredential(CredentialType.Signed, "signing", "hmac-key"));
        var client = vendor.GetTestClient();
        client.DefaultRequestHeaders.Authorization = Basic(Login, Password);
        var body = $$"""{"topic":"location","events":[{"mac":"aabbcc000021","map_id":"{{Guid.NewGuid()}}","site_id":"{{Guid.NewGuid()}}","rssi":-50,"type":"wifi","timestamp":{{DateTimeOffset.UtcNow.ToUnixTimeSeconds()}},"x":10,"y":20}]}""";
        var signature = Convert.ToHexString(HMACSHA256.HashData(Encoding.Default.GetBytes("hmac-key"), Encoding.UTF8.GetBytes(body)));

        var refused = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        refused.Headers.Add("x-mist-signature-v2", "00");
        Assert.Equal(HttpStatusCode.BadRequest, (await client.SendAsync(refused)).StatusCode);

        var signed = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        signed.Headers.Add("x-mist-signature-v2", signature);
        var response = await client.SendAsync(signed);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var routed = await Routed();
        Assert.Equal("aabbcc000021", routed.Device.MacAddress);
        Assert.Equal(DataProviderType.Juniper, routed.Device.DataProviderType);
    }

    [Fact]
    public async Task Extreme_position_passes_the_filter_and_a_bad_credential_is_refused()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(ExtremeHostBuilder.Create(Args, main.Services), DataProviderType.Extreme);
        var client = vendor.GetTestClient();
        var body = $$"""{"eventType":"LOCATION_EVENT","clientMac":"aabbcc000031","sensorMac":"aabbcc0000ff","timestamp":"{{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}}","siteName":"site","floorName":"floor","x":3,"y":4,"confidence":"0.8","floorPlanDetails":{"width":50,"length":40} }""";

        var refused = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        refused.Headers.Add("username", Login);
        refused.Headers.Add("password", "wrong");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.SendAsync(refused)).StatusCode);

        var request = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        request.Headers.Add("username", Login);
        request.Headers.Add("password", Password);
        Assert.Equal(HttpStatusCode.OK, (await client.SendAsync(request)).StatusCode);

        var routed = await Routed();
        Assert.Equal("aabbcc000031", routed.Device.MacAddress);
        Assert.Equal(FloorId, routed.Device.InternalFloorId);
    }

    [Fact]
    public async Task Extreme_device_entered_event_is_routed_as_arrived()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(ExtremeHostBuilder.Create(Args, main.Services), DataProviderType.Extreme);
        var body = $$"""{"eventType":"DEVICE_ENTERED","clientMac":"aabbcc000032","sensorMac":"aabbcc0000ff","timestamp":"{{DateTimeOffset.UtcNow.ToUnixTimeMilliseconds()}}","siteName":"site","floorName":"floor","x":3,"y":4,"rssiValue":-50,"floorPlanDetails":{"width":50,"length":40} }""";

        var request = new HttpRequestMessage(HttpMethod.Post, "/") { Content = new StringContent(body, Encoding.UTF8, "application/json") };
        request.Headers.Add("username", Login);
        request.Headers.Add("password", Password);
        Assert.Equal(HttpStatusCode.OK, (await vendor.GetTestClient().SendAsync(request)).StatusCode);

        var routed = await Routed();
        Assert.Equal(("aabbcc000032", DeviceTransitionType.Arrived), (routed.Device.MacAddress, routed.DeviceTransitionType));
    }

    [Fact]
    public async Task Cisco_webhook_position_passes_the_filter_and_a_bad_credential_is_refused()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(CiscoSpacesHostBuilder.Create(Args, main.Services), DataProviderType.CiscoSpaces);
        var client = vendor.GetTestClient();
        var body = $$"""{"notifications":[{"notificationType":"InOut","boundary":"Inside","deviceId":"aabbcc000041","floorUuid":"site|floor","lastSeen":"{{DateTimeOffset.UtcNow.AddSeconds(-2):yyyy-MM-dd HH:mm:ss.fffzzz}}","locationCoordinate":{"unit":"FEET","x":10,"y":20,"z":0},"confidenceFactor":10}]}""";

        client.DefaultRequestHeaders.Authorization = Basic(Login, "wrong");
        Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("/", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);

        client.DefaultRequestHeaders.Authorization = Basic(Login, Password);
        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);

        var routed = await Routed();
        Assert.Equal("aabbcc000041", routed.Device.MacAddress);
        Assert.Equal(DataProviderType.CiscoSpaces, routed.Device.DataProviderType);
    }

    [Fact]
    public async Task Cisco_webhook_events_of_one_device_each_take_the_floor_of_their_own_notification()
    {
        using var main = await StartMainHost();
        using var vendor = await StartVendorHost(CiscoSpacesHostBuilder.Create(Args, main.Services), DataProviderType.CiscoSpaces);
        var client = vendor.GetTestClient();
        client.DefaultRequestHeaders.Authorization = Basic(Login, Password);
        var lastSeen = DateTimeOffset.UtcNow.AddSeconds(-2).ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
        // The first notification is on a floor the provider does not know, the second on its floor.
        var body = $$"""{"notifications":[{"notificationType":"InOut","boundary":"Inside","deviceId":"aabbcc000042","floorUuid":"site|unknown","lastSeen":"{{lastSeen}}","locationCoordinate":{"unit":"FEET","x":10,"y":20,"z":0},"confidenceFactor":10},{"notificationType":"InOut","boundary":"Inside","deviceId":"aabbcc000042","floorUuid":"site|floor","lastSeen":"{{lastSeen}}","locationCoordinate":{"unit":"FEET","x":10,"y":20,"z":0},"confidenceFactor":10}]}""";

        Assert.Equal(HttpStatusCode.OK, (await client.PostAsync("/", new StringContent(body, Encoding.UTF8, "application/json"))).StatusCode);

        // The second notification's event is routed with its own floor.
        using var cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        while (true)
        {
            lock (_routed)
                if (_routed.Any(r => r.Device.MacAddress == "aabbcc000042" && r.Device.InternalFloorId == FloorId)) break;
            await Task.Delay(20, cts.Token);
        }
    }
}

[CollectionDefinition(VendorHostTests.Name, DisableParallelization = true)]
public class VendorHostCollection;
