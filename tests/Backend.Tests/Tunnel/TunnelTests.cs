using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Net.WebSockets;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using Backend.Tests.FrameworkClient;
using DeploymentServer;
using Dratavo.DorriRo.Tunnel.Service;
using Dratavo.DorriRo.Tunnel.Service.Channels;
using Dratavo.DorriRo.Tunnel.Service.DeviceManagementApi;
using Microsoft.Extensions.Caching.Memory;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.Tunnel;

/// <summary>
/// The tunnel service's own dispatch (HttpTunnelService.WorkDispatcher, run in the loop Start runs
/// it in) behind a loopback http listener put in place of its https one (the managed HttpListener
/// has no certificate binding on Linux), with the client certificate the system database would
/// give, the device REST API faked, the deployment server stand-in and a local server as the device.
/// It runs alone: the comm library's message registry and processing are process-wide, and the
/// other comm tests' servers and tracers running beside it held up the deployment server's answer.
/// </summary>
[Collection(Name)]
public sealed class TunnelTests : IDisposable
{
    public const string Name = "Tunnel";
    private const BindingFlags Private = BindingFlags.Instance | BindingFlags.NonPublic;
    private readonly HttpListener _front = new();
    private readonly HttpListener _deviceApi = new();
    private readonly DeploymentServerStandIn _deploymentServer;
    private readonly int _dsPort = FreePort();
    private readonly int _frontPort = FreePort();
    private readonly HttpTunnelService _tunnel = new(new MemoryCache(new MemoryCacheOptions()));
    private long _permissions;

    public TunnelTests()
    {
        DeploymentServerChannel.Init();
        _deploymentServer = new DeploymentServerStandIn(_dsPort);
        int apiPort = FreePort();
        ValraNixDeviceService.DeviceServiceUrl = $"http://127.0.0.1:{apiPort}/device/";
        _deviceApi.Prefixes.Add($"http://127.0.0.1:{apiPort}/device/");
        _deviceApi.Start();
        _ = ServeDeviceApi();

        _front.Prefixes.Add($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/");
        _front.Start();
        var worker = new CancellationTokenSource();
        typeof(HttpTunnelService).GetField("_listener", Private).SetValue(_tunnel, _front);
        typeof(HttpTunnelService).GetField("_sessions", Private).SetValue(_tunnel, new Dictionary<IPEndPoint, HttpSession>(new HttpTunnelService.Comparer<EndPoint>()));
        typeof(HttpTunnelService).GetField("_worker", Private).SetValue(_tunnel, worker);
        ((Dictionary<int, X509Certificate2>)typeof(HttpTunnelService).GetField("_certificate", Private).GetValue(_tunnel)).Add(1, CreateCertificate());
        var dispatch = typeof(HttpTunnelService).GetMethod("WorkDispatcher", Private);
        _ = Task.Run(async () =>
        {
            while (!worker.IsCancellationRequested)
                await (Task)dispatch.Invoke(_tunnel, null);
        });
    }

    [Fact]
    public async Task RequestWithoutAuthCookieIsRedirectedToLogin()
    {
        using var client = CreateClient(null);
        using var response = await client.GetAsync($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/dev1/d/80/index.html");

        Assert.Equal(HttpStatusCode.Redirect, response.StatusCode);
        Assert.Contains("/sotixsight/account/connect/authorize", response.Headers.Location.ToString());
        Assert.Contains("client_id=valranix", response.Headers.Location.ToString());
    }

    [Fact]
    public async Task HttpRequestIsRelayedToTheDeviceWithRemoteControlPermission()
    {
        _permissions = (long)(RemoteControlPermissions.RemoteControl | RemoteControlPermissions.RemoteControlWebConsole);
        using var device = new LocalHttpServer(200, "hello from the device");
        using var client = CreateClient("token");

        using var response = await client.GetAsync($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/dev1/127.0.0.1/{device.Port}/status?x=1");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("hello from the device", await response.Content.ReadAsStringAsync());
        Assert.Equal("/status?x=1", device.PathAndQuery);
    }

    [Fact]
    public async Task HttpRequestWithAnEmptyUrlSpaceIsRelayedToTheDeviceOnItsLocalHost()
    {
        _permissions = (long)(RemoteControlPermissions.RemoteControl | RemoteControlPermissions.RemoteControlWebConsole);
        using var device = new LocalHttpServer(200, "hello from the device");
        using var client = CreateClient("token");

        using var response = await client.GetAsync($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/dev1//{device.Port}/status");

        Assert.Equal(HttpStatusCode.OK, response.StatusCode);
        Assert.Equal("hello from the device", await response.Content.ReadAsStringAsync());
        Assert.Equal("/status", device.PathAndQuery);
    }

    [Fact]
    public async Task DeviceWithoutRemoteControlPermissionIsRefused()
    {
        _permissions = (long)RemoteControlPermissions.RemoteControlWebConsole;
        using var device = new LocalHttpServer(200, "hello from the device");
        using var client = CreateClient("token");

        using var response = await client.GetAsync($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/dev1/127.0.0.1/{device.Port}/status");

        Assert.Equal(HttpStatusCode.Forbidden, response.StatusCode);
        Assert.Equal(0, device.RequestCount);
    }

    [Fact]
    public async Task WebSocketBecomesTerminalSessionWhoseBytesReachTheDeviceAndComeBack()
    {
        _permissions = (long)(RemoteControlPermissions.RemoteControl | RemoteControlPermissions.RemoteControlCommands);
        var echo = new TcpListener(IPAddress.Loopback, 0);
        echo.Start();
        var received = new MemoryStream();
        _ = Task.Run(async () =>
        {
            using var socket = await echo.AcceptTcpClientAsync();
            var stream = socket.GetStream();
            var buffer = new byte[1024];
            int count;
            while ((count = await stream.ReadAsync(buffer)) > 0)
            {
                received.Write(buffer, 0, count);
                await stream.WriteAsync(buffer.AsMemory(0, count));
            }
        });

        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        using var terminal = new ClientWebSocket();
        terminal.Options.SetRequestHeader("Cookie", "XSAuth=token");
        await terminal.ConnectAsync(new Uri($"ws://127.0.0.1:{_frontPort}/sotixsight/tunnel/dev1/d/{((IPEndPoint)echo.LocalEndpoint).Port}/"), timeout.Token);
        await terminal.SendAsync(Encoding.UTF8.GetBytes("ls -l\n"), WebSocketMessageType.Text, true, timeout.Token);
        var answer = new byte[1024];
        var result = await terminal.ReceiveAsync(answer, timeout.Token);
        echo.Stop();

        Assert.Equal("ls -l\n", Encoding.UTF8.GetString(answer, 0, result.Count));
        Assert.Equal("ls -l\n", Encoding.UTF8.GetString(received.ToArray()));
    }

    [Fact]
    public async Task SupportFileIsServed()
    {
        var folder = Path.Combine(AppContext.BaseDirectory, "SupportFiles");
        var name = $"terminal-{Guid.NewGuid():N}.html";
        Directory.CreateDirectory(folder);
        File.WriteAllText(Path.Combine(folder, name), "<html>terminal</html>");
        try
        {
            using var client = CreateClient("token");
            using var response = await client.GetAsync($"http://127.0.0.1:{_frontPort}/sotixsight/tunnel/{name}");

            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            Assert.Equal("text/html", response.Content.Headers.ContentType.MediaType);
            Assert.Equal("<html>terminal</html>", await response.Content.ReadAsStringAsync());
        }
        finally
        {
            File.Delete(Path.Combine(folder, name));
        }
    }

    public void Dispose()
    {
        _tunnel.Stop();
        _front.Close();
        _deviceApi.Close();
        _deploymentServer.Dispose();
    }

    private static HttpClient CreateClient(string authCookie)
    {
        var client = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, UseCookies = false }) { Timeout = TimeSpan.FromSeconds(30) };
        if (authCookie != null)
            client.DefaultRequestHeaders.Add("Cookie", $"XSAuth={authCookie}");
        return client;
    }

    /// <summary>
    /// The device REST API: device dev1 on connection 1, the test's permissions, and the
    /// deployment server stand-in as its remote-control host.
    /// </summary>
    private async Task ServeDeviceApi()
    {
        while (_deviceApi.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _deviceApi.GetContextAsync();
            }
            catch (Exception) when (!_deviceApi.IsListening)
            {
                return;
            }

            var path = context.Request.Url.AbsolutePath;
            string json = path.EndsWith("/permissions") ? $"{{\"DeviceId\":\"dev1\",\"Permissions\":{_permissions}}}"
                : path.EndsWith("/rc") ? $"{{\"Data\":{{\"Host\":\"127.0.0.1:{_dsPort}\",\"DeviceId\":\"dev1\"}}}}"
                : "{\"McConnectionId\":1,\"McVersion\":\"2026.1.0\"}";
            var bytes = Encoding.UTF8.GetBytes(json);
            context.Response.ContentType = "application/json";
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        }
    }

    /// <summary>
    /// The client certificate for connection 1 that the system database would give.
    /// </summary>
    private static X509Certificate2 CreateCertificate()
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=Tunnel Service", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(30));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    }
}

[CollectionDefinition(TunnelTests.Name, DisableParallelization = true)]
public class TunnelCollection;
