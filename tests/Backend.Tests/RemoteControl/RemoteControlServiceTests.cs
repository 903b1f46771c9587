using System.Net;
using System.Net.Http;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Principal;
using System.Text;
using System.Text.Encodings.Web;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Xunit;
using Backend.Tests.SelfHost;
using Dratavo.DorriRo.Framework.Configuration.Providers;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.UserAccessControl;
using Dratavo.DorriRo.Service.Contracts.Account;
using Dratavo.DorriRo.Service.Contracts.Activity;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;
using Dratavo.DorriRo.Service.RemoteControl.Database.Interface;
using Dratavo.DorriRo.Service.RemoteControl.Providers;
using Dratavo.DorriRo.Service.RemoteControl.RestApi.Controllers;
using Backend.Tests.RestApi;

namespace Backend.Tests.RemoteControl;

/// <summary>
/// The remote control service's controller over a test server, with the program's session
/// provider over a faked session store and a faked settings store. A request carrying "X-Admin"
/// signs in as a system administrator.
/// </summary>
public sealed class RemoteControlServiceTests : IAsyncLifetime
{
    private readonly Dictionary<Type, object> _settings = new();
    private readonly List<(int McConnectionId, IPrincipal User)> _sockets = new();
    private IHost _host;
    private HttpClient _client;

    public async Task InitializeAsync()
    {
        var container = new UnityContainer();
        container.RegisterInstance(FakeOf.Create<IConfigurationProvider>(
            ("ReadConfiguration", (m, _) => _settings.GetValueOrDefault(m.GetGenericArguments()[0]) ?? Activator.CreateInstance(m.GetGenericArguments()[0])),
            ("UpdateConfiguration", (m, a) => _settings[m.GetGenericArguments()[0]] = a[0])));
        container.RegisterInstance(FakeOf.Create<IRcSessionDataProvider>(("GetSessions", (_, _) => new[]
        {
            new RemoteControlSessionModel { Id = 4, DeviceId = "dev-1", McConnectionId = 2 },
        })));
        container.RegisterType<IRemoteControlSessionProvider, RemoteControlSessionProvider>();
        container.RegisterInstance(FakeOf.Create<IRemoteControlServerService>(("InitializeWebSocketConnection", (_, a) => Answer((int)a[0], (WebSocket)a[1], (IPrincipal)a[2]))));
        container.RegisterInstance(new Lazy<int?>(() => null));
        container.RegisterInstance(FakeOf.Create<ITokenGenerator>());
        container.RegisterInstance(FakeOf.Create<IActivityService>());
        container.RegisterInstance(FakeOf.Create<IAttachmentActivityService>());
        container.RegisterInstance(FakeOf.Create<ILoginService>());
        container.RegisterInstance(FakeOf.Create<IAccessControlService>());

        _host = new HostBuilder()
            .UseOwnUnityServiceProvider(container)
            .ConfigureWebHost(web => web
                .UseTestServer()
                .ConfigureServices(services =>
                {
                    // A viewer; a request with "X-Admin" is a system administrator's.
                    services.AddTestAuthentication(request => request.Headers.ContainsKey("X-Admin")
                        ? [new Claim(ClaimTypes.Name, "viewer"), new Claim("UserId", Guid.NewGuid().ToString()), new Claim("SystemAdmin", "true")]
                        : [new Claim(ClaimTypes.Name, "viewer"), new Claim("UserId", Guid.NewGuid().ToString())]);
                    services.AddAuthorization(options => options.AddPolicy("DefaultOrAssumeRcRole", policy => policy.RequireAuthenticatedUser()));
                    services.AddControllers().AddApplicationPart(typeof(RemoteControlController).Assembly).AddNewtonsoftJson();
                })
                .Configure(app => app.UseWebSockets().UseRouting().UseAuthentication().UseAuthorization().UseEndpoints(endpoints => endpoints.MapControllers())))
            .Build();
        await _host.StartAsync();
        _client = _host.GetTestClient();
    }

    public async Task DisposeAsync()
    {
        _client.Dispose();
        await _host.StopAsync();
        _host.Dispose();
    }

    private async Task Answer(int mcConnectionId, WebSocket socket, IPrincipal user)
    {
        _sockets.Add((mcConnectionId, user));
        var buffer = new byte[1024];
        var received = await socket.ReceiveAsync(buffer, CancellationToken.None);
        await socket.SendAsync(buffer.AsMemory(0, received.Count), WebSocketMessageType.Text, true, CancellationToken.None);
        await socket.CloseAsync(WebSocketCloseStatus.NormalClosure, null, CancellationToken.None);
    }

    private Task<HttpResponseMessage> Put(string path, object body) =>
        _client.PutAsync(path, new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json"));

    [Fact]
    public async Task ScreenCaptureConfig_IsWrittenAndReadBack()
    {
        using var put = await Put("/config/screencapture", new ScreenCaptureConfig { ImageFormat = "jpeg", ImageQuality = 80, BitDepth = 24 });
        Assert.Equal(HttpStatusCode.OK, put.StatusCode);

        var read = JObject.Parse(await _client.GetStringAsync("/config/screencapture"));
        Assert.Equal("jpeg", (string)read["imageFormat"]);
        Assert.Equal(80, (int)read["imageQuality"]);
        Assert.Equal(24, (int)read["bitDepth"]);
    }

    [Fact]
    public async Task ScreenCaptureConfig_WithQualityOutOfRange_IsRefusedAndNotWritten()
    {
        using var put = await Put("/config/screencapture", new ScreenCaptureConfig { ImageFormat = "PNG", ImageQuality = 9, BitDepth = 32 });

        Assert.Equal(HttpStatusCode.BadRequest, put.StatusCode);
        Assert.Equal("Screen image quality must be between 10 and 100.", await put.Content.ReadAsStringAsync());
        Assert.False(_settings.ContainsKey(typeof(ScreenCaptureConfig)));
    }

    [Fact]
    public async Task VideoRecordingConfig_WithAFlagLeftOut_IsRefusedAndNotWritten()
    {
        using var put = await Put("/config/videorecording", new VideoRecordingUserConfig { RecordMouseMovement = true, RecordMouseClicks = false });

        Assert.Equal(HttpStatusCode.BadRequest, put.StatusCode);
        Assert.False(_settings.ContainsKey(typeof(VideoRecordingUserConfig)));
    }

    [Fact]
    public async Task Sessions_AreListedForASystemAdministrator()
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, "/rcsessions");
        request.Headers.Add("X-Admin", "true");
        using var response = await _client.SendAsync(request);

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        var session = Assert.Single(JArray.Parse(await response.Content.ReadAsStringAsync()));
        Assert.Equal("dev-1", (string)session["deviceId"]);
        Assert.Equal(2, (int)session["mcConnectionId"]);
    }

    [Fact]
    public async Task Sessions_AreRefusedToOtherUsers()
    {
        using var response = await _client.GetAsync("/rcsessions");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
    }

    [Fact]
    public async Task SessionRequest_OverTheWebSocket_ReachesTheRemoteControlServerWithTheUser()
    {
        var socketClient = _host.GetTestServer().CreateWebSocketClient();
        socketClient.SubProtocols.Add("mobicontrol-rc-v1");
        using var socket = await socketClient.ConnectAsync(new Uri(_host.GetTestServer().BaseAddress, "wss/7"), CancellationToken.None);
        await socket.SendAsync(Encoding.UTF8.GetBytes("{\"deviceId\":\"dev-1\"}"), WebSocketMessageType.Text, true, CancellationToken.None);
        var buffer = new byte[1024];
        var received = await socket.ReceiveAsync(buffer, CancellationToken.None);

        Assert.Equal("{\"deviceId\":\"dev-1\"}", Encoding.UTF8.GetString(buffer, 0, received.Count));
        var (mcConnectionId, user) = Assert.Single(_sockets);
        Assert.Equal(7, mcConnectionId);
        Assert.Equal("viewer", user.Identity.Name);
    }

    [Fact]
    public async Task SessionRoute_WithoutAWebSocket_IsRefused()
    {
        using var response = await _client.GetAsync("/wss/7");

        Assert.Equal(HttpStatusCode.BadRequest, response.StatusCode);
        Assert.Empty(_sockets);
    }
}
