using System.Net;
using System.Text;
using Backend.Tests.FrameworkClient;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.DorriRo.Framework.CommConnections.XdsToXds;
using Dratavo.DorriRo.LiveSupport.Integration.Common;
using Dratavo.DorriRo.LiveSupport.InterServerMessaging;
using Dratavo.MobiControl.DataTypes;
using Microsoft.Extensions.Caching.Memory;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections;

/// <summary>
/// XDS A dials XDS B (the host with the lower id) with its client, and B answers with its server
/// commands, registered as the self-host registers them.
/// </summary>
public class XdsToXdsTests : IDisposable
{
    private readonly Guid _guidA = Guid.NewGuid();
    private readonly Guid _guidB = Guid.NewGuid();
    private readonly int _port = FreePort();
    private readonly CommServer _serverA = new CommServer(new CommTracerSettingsManager(new DebugHandler(), new FakeTracerSettings(), DebuggableCommConnection.Server));
    private readonly CommServer _serverB = new CommServer(new CommTracerSettingsManager(new DebugHandler(), new FakeTracerSettings(), DebuggableCommConnection.Server));
    private readonly InterMellerexServerManager _mellerexA = new InterMellerexServerManager();
    private readonly FakeMellerexHandler _mellerexHandlerB = new FakeMellerexHandler();
    private readonly FakeLiveViewXds _liveViewB = new FakeLiveViewXds();
    private readonly MemoryCache _cacheB = new MemoryCache(new MemoryCacheOptions());
    private readonly XdsServiceClient _clientA;

    public XdsToXdsTests()
    {
        CommConnectionsHelper.InitializeSigningKey(Encoding.UTF8.GetBytes(SigningKey));
        var mellerexIds = new DefaultMellerexServerIdProvider();

        var hostB = FakeHostProvider.NewHost(0);
        hostB.HostPublicId = _guidB;
        hostB.CommPort = _port;
        var hostsA = new FakeHostProvider(hostB);
        hostsA.CurrentHost.HostPublicId = _guidA;
        _clientA = new XdsServiceClient(_serverA, new MemoryCache(new MemoryCacheOptions()), hostsA, mellerexIds, _mellerexA);

        var hostsB = new FakeHostProvider();
        hostsB.CurrentHost.HostPublicId = _guidB;
        var clientB = new XdsServiceClient(_serverB, _cacheB, hostsB, mellerexIds, new InterMellerexServerManager());
        var commandsB = new XdsServerCommands(hostsB, clientB, new InterMellerexServerManager(), mellerexIds, _liveViewB, new FakeFindDeviceXds(), new CommConnectionValidator(), _cacheB);
        ServiceChannelFactory.RegisterService<IInterMellerexMessageHandler>(_mellerexHandlerB, mustAuthenticateCommAccess: false, CommConnectionsHelper.EnsureAuthenticated);
        ServiceChannelFactory.RegisterService<IXdsServerCommands>(commandsB, mustAuthenticateCommAccess: false, CommConnectionsHelper.EnsureAuthenticated);

        // CommServer.Start takes its certificate from the Windows machine store, which Linux lacks,
        // so B's server gets one here and listens on loopback only.
        _serverB.Server.Configuration.LocalCertificate = Certificate;
        _serverB.Server.Configuration.RequireClientCertificate = false;
        _serverB.Server.Start(new[] { new IPEndPoint(IPAddress.Loopback, _port) });
    }

    public void Dispose()
    {
        _clientA.Stop();
        _serverA.Stop();
        _serverB.Stop();
    }

    [Fact]
    public async Task ServersAuthenticateCallEachOtherAndNoticeTheDrop()
    {
        _clientA.Start();

        var commandsB = await WaitFor(() => _clientA.GetXdsServer(_guidB), c => c != null);
        var mellerexB = await WaitFor(() => _mellerexA.GetServer(_guidB.ToString()), s => s != null);
        Assert.NotNull(commandsB);
        var answer = await mellerexB.InterMellerexMessageHandler.DeliverByParticipantId(Guid.NewGuid(), "hello").WaitAsync(Limit);
        commandsB.UpdateLiveViewFlags("device-1", 5, new[] { 7 });

        Assert.Equal(200, answer.StatusCode);
        Assert.Equal("hello", await _mellerexHandlerB.Delivered.Task.WaitAsync(Limit));
        var flags = await _liveViewB.Flags.Task.WaitAsync(Limit);
        Assert.Equal(("device-1", 5, 7), (flags.DeviceId, flags.Flag, flags.Sessions.Single()));

        _serverB.Server.Stop();

        Assert.Null(await WaitFor(() => _clientA.GetXdsServer(_guidB), c => c == null));
        Assert.Null(await WaitFor(() => _mellerexA.GetServer(_guidB.ToString()), s => s == null));
    }

    [Fact]
    public async Task PeerWithoutValidTokenIsRefusedAndDroppedOnItsFirstCall()
    {
        using var environment = new CommEnvironment { Configuration = { Ssl = true } };
        var connection = await environment.ConnectAsync("127.0.0.1", _port, timeoutMilliseconds: 5000);
        var commandsB = connection.CreateChannel<IXdsServerCommands>();

        Assert.Equal(string.Empty, await commandsB.RegisterClient(_guidA, CommConnectionsHelper.GenerateToken(Guid.NewGuid())).WaitAsync(Limit));
        Assert.ThrowsAny<OperationCanceledException>(() => commandsB.SyncAuthCode("code", "token", null, null, null, "client", 1));
        Assert.False(_cacheB.TryGetValue("code", out _));
        Assert.False(await WaitFor(() => connection.DataLink.IsConnected, connected => !connected));
    }
}
