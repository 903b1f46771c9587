using System.Net;
using System.Net.Http;
using System.Security.Claims;
using System.Text;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Newtonsoft.Json;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using Backend.Tests.FrameworkClient;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Caching.CacheStorage;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.MobiControl;
using Dratavo.DorriRo.Framework.MobiControl.Client;
using Dratavo.DorriRo.Framework.MobiControl.Converters;
using Dratavo.DorriRo.Framework.MobiControl.Model;
using Dratavo.DorriRo.Framework.MobiControl.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.Service.Account.RestApi.Providers;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Device;
using Dratavo.DorriRo.Service.Contracts.DeviceWatcher;
using Dratavo.DorriRo.Service.Device.Database.Interface;
using Dratavo.DorriRo.Service.Device.RestApi;
using Dratavo.DorriRo.Service.Device.RestApi.Controllers;
using Backend.Tests.RestApi;

namespace Backend.Tests.Devices;

/// <summary>
/// The device service's controllers in a test server (AddDeviceService registrations, faked data providers and
/// services) talking to a device server on a local listener; the device cache knows "SA-1" as device "mc-1" of
/// connection 5.
/// </summary>
public sealed class DeviceControllerTests
{
    private const int ConnectionId = 5;

    private static async Task<(IHost Host, HttpClient Client)> StartAsync(LocalHttpServer deviceServer, bool licensed = true)
    {
        var connection = new McConnectionModel { Id = ConnectionId, ConnectionName = "mc", AccessUrl = $"http://127.0.0.1:{deviceServer.Port}/MobiControl/", McVersion = new Version(2026, 1, 1) };
        var info = FakeOf.Create<IMobiControlInfoService>(("GetVersionAsync", (_, _) => Task.FromResult(connection.McVersion)), ("GetVersion", (_, _) => connection.McVersion));
        var licence = FakeOf.Create<ILicenseDataProvider>(("CheckLicenseAsync", (_, _) => Task.FromResult(licensed)));
        var client = new McServiceFactory(licence, new MemoryCache(new MemoryCacheOptions()), info).CreateMcPublicService(connection.ToRestApiConfig(null), ConnectionId);
        client.Connection.ApplyToken("mc-token");

        var container = new UnityContainer();
        container.RegisterInstance<IMemoryCache>(new MemoryCache(new MemoryCacheOptions()));
        container.AddDeviceService();
        container.RegisterInstance(FakeOf.Create<IDeviceDataProvider>(("GetAsync", (_, args) => Task.FromResult((string)args[0] == "SA-1"
            ? new DeviceData { DeviceId = "SA-1", DeviceName = "Lab-1", McConnectionId = ConnectionId, McDeviceId = "mc-1" }
            : null))));
        container.RegisterInstance(FakeOf.Create<IModelSpecsDataProvider>());
        container.RegisterInstance(FakeOf.Create<IMobiControlClientProvider>(
            ("GetMcPublicServiceClient", (_, _) => Task.FromResult(client)),
            ("GetDefaultMcPublicServiceClient", (_, _) => Task.FromResult(client)),
            ("GetMConnection", (_, _) => Task.FromResult(connection)),
            ("GetAllMConnections", (_, _) => Task.FromResult<IEnumerable<McConnectionModel>>([connection]))));
        container.RegisterInstance(info);
        container.RegisterInstance(new DeviceServiceConfig { McVersion = "2026.1.1", DeviceSearchResultsMax = 10, DeviceTakeResultsMax = 50 });
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(("ReadConfiguration", (method, _) =>
            method.ReturnType == typeof(NativeLogOnConfig) ? new NativeLogOnConfig { Enabled = true } : Activator.CreateInstance(method.ReturnType))));
        container.RegisterInstance(FakeOf.Create<ISessionService>());
        container.RegisterInstance(FakeOf.Create<ILicenseProvider>());
        container.RegisterInstance(FakeOf.Create<ICacheCleaner>());
        container.RegisterInstance(FakeOf.Create<IMessenger>());
        container.RegisterInstance(FakeOf.Create<IDeviceWatcherService>());
        container.RegisterInstance(FakeOf.Create<IReadOnlyHostProvider>());
        container.RegisterInstance(new ClaimsIdentity());
        container.RegisterFactory<TokenGenerator>(_ => null);

        var host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    services.AddHttpContextAccessor();
                    services.AddTestAuthentication(TestAuthenticationHandler.WorkflowServiceUser);
                    services.AddAuthorization(options => options.AddPolicy("DefaultOrAssumeRcRole", policy => policy.RequireAuthenticatedUser()));
                    services.AddControllers().AddApplicationPart(typeof(DeviceController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await host.StartAsync();
        return (host, host.GetTestClient());
    }

    private static string Devices(params string[] names)
        => JsonConvert.SerializeObject(names.Select((name, index) => new { DeviceId = $"mc-{index + 1}", DeviceName = name, Platform = "Android", Family = "Android" }));

    private static async Task<T> ReadAsync<T>(HttpResponseMessage response)
    {
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        return JsonConvert.DeserializeObject<T>(await response.Content.ReadAsStringAsync());
    }

    [Fact]
    public async Task DeviceSearchKeepsTheDevicesWhoseNameHoldsTheText()
    {
        using var deviceServer = new LocalHttpServer(200, Devices("Printer", "lab-2", "Lab-1", "Alab"));
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var devices = await ReadAsync<List<DeviceModel>>(await client.GetAsync("/?searchText=lab&connectionIds=5&excludeIds=SA-x"));

            Assert.Equal(["Lab-1", "lab-2", "Alab"], devices.Select(d => d.DeviceName));
            Assert.All(devices, d => Assert.Equal(ConnectionId, d.McConnectionId));
            Assert.StartsWith("GET /MobiControl/api/devices", deviceServer.Method + " " + deviceServer.PathAndQuery);
            Assert.Contains("lab", Uri.UnescapeDataString(Uri.UnescapeDataString(deviceServer.PathAndQuery)));
            Assert.Equal("Bearer mc-token", deviceServer.Authorization);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task DeviceListOfGivenIdsComesFromTheDeviceServer()
    {
        using var deviceServer = new LocalHttpServer(200, JsonConvert.SerializeObject(new { DeviceId = "mc-1", DeviceName = "Lab-1", Platform = "Android", Family = "Android" }));
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var devices = await ReadAsync<List<DeviceModel>>(await client.GetAsync("/?deviceIds=SA-1&connectionIds=5"));

            var device = Assert.Single(devices);
            Assert.Equal("Lab-1", device.DeviceName);
            Assert.Equal("mc-1", device.McDeviceId);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task DeviceInfoIsReadFromTheDeviceServer()
    {
        using var deviceServer = new LocalHttpServer(200, JsonConvert.SerializeObject(new { DeviceId = "mc-1", DeviceName = "Lab-1", Platform = "Android", Family = "Android", Model = "TC52" }));
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var device = await ReadAsync<DeviceModel>(await client.GetAsync("/SA-1?connectionIds=5"));

            Assert.Equal("Lab-1", device.DeviceName);
            Assert.Equal("TC52", device.Model);
            Assert.Equal("/MobiControl/api/devices/mc-1", deviceServer.PathAndQuery);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task DevicesInfoOfACachedDeviceIsAnsweredFromTheCache()
    {
        using var deviceServer = new LocalHttpServer(500, "{}");
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var devices = await ReadAsync<List<DeviceModel>>(await client.PostAsync("/info?connectionIds=5", new StringContent("[\"SA-1\"]", Encoding.UTF8, "application/json")));

            Assert.Equal("Lab-1", Assert.Single(devices).DeviceName);
            Assert.Equal(0, deviceServer.RequestCount);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task DeviceActionIsSentToTheDeviceServer()
    {
        using var deviceServer = new LocalHttpServer(200, "{}");
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var request = new HttpRequestMessage(HttpMethod.Post, "/deviceAction?connectionIds=5")
            {
                Content = new StringContent(JsonConvert.SerializeObject(new { DeviceId = "SA-1", ActionInfo = "{\"Action\":\"Lock\"}" }), Encoding.UTF8, "application/json")
            };
            request.Headers.Referrer = new Uri("http://localhost/devices/");

            var response = await client.SendAsync(request);

            Assert.True(response.IsSuccessStatusCode, response.StatusCode.ToString());
            Assert.Equal("POST /MobiControl/api/devices/mc-1/actions", deviceServer.Method + " " + deviceServer.PathAndQuery);
            Assert.Equal("{\"Action\":\"Lock\"}", deviceServer.Body);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task CompatibilityOfAnUncachedDeviceIsAskedOfTheDefaultServer()
    {
        using var deviceServer = new LocalHttpServer(200, "{}");
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var response = await client.GetAsync("/compatibility?deviceIds=SA-x&desiredAction=Lock&connectionIds=5");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal(1, deviceServer.RequestCount);
            Assert.Contains("\"SA-x\"", deviceServer.Body);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task CheckinOfAnUnknownDeviceAnswersNoResult()
    {
        using var deviceServer = new LocalHttpServer(200, "{}");
        var (host, client) = await StartAsync(deviceServer);
        using (host)
        {
            var devices = await ReadAsync<List<DeviceCheckinResult>>(await client.PostAsync("/checkinDevices?connectionIds=5",
                new StringContent(JsonConvert.SerializeObject(new { DeviceIds = "SA-x" }), Encoding.UTF8, "application/json")));

            Assert.Empty(devices);
            Assert.Equal(0, deviceServer.RequestCount);
            await host.StopAsync();
        }
    }

    [Fact]
    public async Task LicenceRefusedForTheDeviceServerIsAnswered422()
    {
        using var deviceServer = new LocalHttpServer(200, "{}");
        var (host, client) = await StartAsync(deviceServer, licensed: false);
        using (host)
        {
            var response = await client.GetAsync("/SA-1?connectionIds=5");

            Assert.Equal(HttpStatusCode.UnprocessableEntity, response.StatusCode);
            Assert.Contains("\"licenseExpired\":true", await response.Content.ReadAsStringAsync());
            Assert.Equal(0, deviceServer.RequestCount);
            await host.StopAsync();
        }
    }
}
