using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.MobiControl.DataTypes;
using Xunit;

namespace Backend.Tests.Comm;

public interface ICommTestService
{
    Task<string> Echo(string text);

    [OneWayOperation]
    void Notify(string text);

    Task<string> Wait();

    [AllowAnonymous]
    string Hello(string name);
}

public class CommLinkTests : IDisposable
{
    private static readonly TimeSpan Limit = TimeSpan.FromSeconds(10);

    private readonly TestService _service = new TestService();
    private readonly Service _server = new Service();
    private readonly ServerConnectionManager _client = new ServerConnectionManager();
    private readonly int _port = FreePort();

    public CommLinkTests()
    {
        ServiceChannelFactory.RegisterService<ICommTestService>(_service);
        _server.Configuration.Ssl = true;
        _server.Configuration.LocalCertificate = Certificate.Value;
        _server.Start(new[] { new IPEndPoint(IPAddress.Loopback, _port) });
        _client.Environment.Configuration.Ssl = true;
        _client.SecureConnectionOnly = true;
        _client.AddServer(1, "test", "127.0.0.1", _port);
    }

    public void Dispose()
    {
        _client.Dispose();
        _server.Dispose();
    }

    [Fact]
    public async Task RemoteCallOverTlsGetsTheServiceAnswer()
    {
        var connection = await ConnectAsync();
        var channel = connection.CreateChannel<ICommTestService>();

        Assert.Equal("echo: ping", await channel.Echo("ping").WaitAsync(Limit));
        Assert.True(connection.DataLink.IsEncrypted);
        Assert.Equal(1, _client.GetServerIdByConnection(connection.DataLink));
    }

    [Fact]
    public async Task OneWayCallArrivesWithoutReply()
    {
        var channel = ServiceChannelFactory.CreateChannel<ICommTestService>(await ConnectAsync());

        // The service holds the call until released, so only a one-way call returns before that.
        await Task.Run(() => channel.Notify("hello")).WaitAsync(Limit);

        Assert.Equal("hello", await _service.Notified.Task.WaitAsync(Limit));
        _service.Release.Set();
    }

    [Fact]
    public async Task DroppedConnectionFailsThePendingCallAndIsReported()
    {
        var disconnected = new TaskCompletionSource<ICommConnection>();
        _client.OnDisconnected += (_, c) => disconnected.TrySetResult(c);
        var connection = await ConnectAsync();
        var pending = connection.CreateChannel<ICommTestService>().Wait();
        await _service.Waiting.Task.WaitAsync(Limit);

        _server.Stop();

        await Assert.ThrowsAnyAsync<OperationCanceledException>(() => pending.WaitAsync(Limit));
        Assert.Same(connection, await disconnected.Task.WaitAsync(Limit));
        Assert.False(connection.DataLink.IsConnected);
    }

    [Fact]
    public async Task AuthorizationCallbackRefusesCallsButNotAnonymousOnes()
    {
        ServiceChannelFactory.RegisterService<ICommTestService>(_service, false, c => throw new UnauthorizedAccessException("not validated"));
        var channel = (await ConnectAsync()).CreateChannel<ICommTestService>();

        var refused = await Assert.ThrowsAsync<InvalidOperationException>(() => channel.Echo("ping").WaitAsync(Limit));
        Assert.Contains("not validated", refused.Message);
        Assert.Equal("hello anon", channel.Hello("anon"));
    }

    [Fact]
    public async Task TracerWithPasscodeReceivesTheMessagesOfOtherConnections()
    {
        var handler = (MessageProtocolHandler)_server.Configuration.Protocol;
        handler.DebugHandler = new DebugHandler
        {
            DebugLevel = 2,
            TracerAuthSettings = new CommTracerAuthSettings { Passcode = "secret", ValidFromUtc = DateTime.UtcNow.AddHours(-1), ValidToUtc = DateTime.UtcNow.AddHours(1) }
        };
        var traced = new TaskCompletionSource<CommDebugMsg>();
        MessageProcessorFactory.GlobalInstance.Register<CommDebugMsg>(m => m.Command == CommDebugMsg.DebugCommand.Trace && traced.TrySetResult(m));
        var tracerEnvironment = new CommEnvironment { Configuration = { Ssl = true } };
        var tracer = await tracerEnvironment.ConnectAsync("127.0.0.1", _port, timeoutMilliseconds: 5000);
        var start = new CommDebugMsg { Command = CommDebugMsg.DebugCommand.Start, Message = "secret", Flags = CommDebugMsg.DebugFlags.Inbound };

        var answer = (CommDebugMsg)await tracer.SendRequestAsync(start, 5000);
        await (await ConnectAsync()).CreateChannel<ICommTestService>().Echo("traced").WaitAsync(Limit);

        Assert.Equal(CommDebugMsg.DebugCommand.Accepted, answer.Command);
        Assert.Contains("RemoteCall", (await traced.Task.WaitAsync(Limit)).Message);
        tracerEnvironment.Dispose();
    }

    [Fact]
    public async Task LinkWhosePeerStopsPulsingIsDropped()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var environment = new CommEnvironment();
        ((MessageProtocolHandler)environment.Configuration.Protocol).PulseInterval = 1;
        var connecting = environment.ConnectAsync("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port, timeoutMilliseconds: 5000);
        using var peer = await listener.AcceptSocketAsync();
        var connection = await connecting;

        // One pulse announcing a 1-second interval, then silence.
        var pulse = new byte[12];
        BinaryPrimitives.WriteInt32LittleEndian(pulse, 8);
        pulse[4] = 1;
        pulse[5] = (byte)MessageFlags.Pulse;
        BinaryPrimitives.WriteInt32LittleEndian(pulse.AsSpan(8), 1);
        peer.Send(pulse);

        var deadline = DateTime.UtcNow + Limit;
        while (connection.DataLink.IsConnected && DateTime.UtcNow < deadline)
        {
            await Task.Delay(100);
        }

        Assert.False(connection.DataLink.IsConnected);
        listener.Stop();
        environment.Dispose();
    }

    private async Task<ICommConnection> ConnectAsync()
    {
        var connected = new TaskCompletionSource<ICommConnection>();
        _client.OnConnected += (_, c) => connected.TrySetResult(c);
        _client.Start();
        return await connected.Task.WaitAsync(Limit);
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    private static readonly Lazy<X509Certificate2> Certificate = new Lazy<X509Certificate2>(() =>
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest("CN=localhost", rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var certificate = request.CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddDays(1));
        return X509CertificateLoader.LoadPkcs12(certificate.Export(X509ContentType.Pfx), null);
    });

    private sealed class TestService : ICommTestService
    {
        public TaskCompletionSource<string> Notified { get; } = new TaskCompletionSource<string>();

        public TaskCompletionSource<bool> Waiting { get; } = new TaskCompletionSource<bool>();

        public ManualResetEventSlim Release { get; } = new ManualResetEventSlim();

        public Task<string> Echo(string text) => Task.FromResult("echo: " + text);

        public void Notify(string text)
        {
            Notified.TrySetResult(text);
            Release.Wait(3 * Limit);
        }

        public Task<string> Wait()
        {
            Waiting.TrySetResult(true);
            return new TaskCompletionSource<string>().Task;
        }

        public string Hello(string name) => "hello " + name;
    }
}
