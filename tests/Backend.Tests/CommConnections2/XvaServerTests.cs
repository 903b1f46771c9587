using System.Net;
using Dratavo.Comm;
using Dratavo.DorriRo.Framework.CommConnections.Common;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Comm;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.MobiControl.DataTypes;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Comm.Server;
using Dratavo.DorriRo.VideoAgent.Configuration.Options;
using Dratavo.DorriRo.VideoAgent.Configuration.Registry;
using Dratavo.DorriRo.VideoAgent.Hosting;
using Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;
using Microsoft.Extensions.Logging.Abstractions;
using Microsoft.Extensions.Options;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections2;

public class XvaServerTests : IDisposable
{
    private readonly int _port = FreePort();
    private readonly TestCommServer _commServer = new TestCommServer();
    private readonly FakeXvaInstanceDataProvider _database = new FakeXvaInstanceDataProvider();
    private readonly XvaConnectionManager _manager;
    private readonly CommEnvironment _agent = new CommEnvironment();
    private readonly XvaInstance _instance = new XvaInstance { ComponentId = Guid.NewGuid(), HostName = "agent", AppVersion = "1.0", Fqdn = "agent.test" };

    public XvaServerTests()
    {
        _manager = new XvaConnectionManager(_database, null);
        ServiceChannelFactory.RegisterService<IXvaClientChannel>(new XvaClientChannel(_manager, _commServer), mustAuthenticateCommAccess: false);
        ServiceChannelFactory.RegisterService<IXvaServerChannel>(new AgentChannel());
        _commServer.Start(new CommServerConfig { Port = _port });
        _agent.Configuration.Ssl = true;
    }

    public void Dispose()
    {
        _agent.Dispose();
        _commServer.Stop();
    }

    [Fact]
    public async Task RegisteredAgentGetsTheCallsForItsCameras()
    {
        var agent = await RegisterAgentAsync();

        var result = await _manager.StartCameraStreamAsync(_instance.ComponentId, 7).WaitAsync(Limit);

        Assert.Equal(RegisterErrorCode.Success, agent.Response.ErrorCode);
        Assert.Equal(7, result.XvaStreamId);
        Assert.True(_database.Inserted.IsRunning);
    }

    [Fact]
    public async Task DroppedAgentIsMarkedNotRunningAndGetsNoMoreCalls()
    {
        var agent = await RegisterAgentAsync();

        agent.Connection.Disconnect();
        var (marked, ignoredColumns) = await _database.Updated.Task.WaitAsync(Limit);
        var result = await _manager.StartCameraStreamAsync(_instance.ComponentId, 7);

        Assert.False(marked.IsRunning);
        Assert.Equal(XvaInstanceDataColumns.None, ignoredColumns & XvaInstanceDataColumns.IsRunning);
        Assert.False(result.Result);
    }

    [Fact]
    public async Task TheVideoAgentRegistersOverItsConnectionAndAnswersTheServersCall()
    {
        CommConnectionsHelper.InitializeSigningKey(System.Text.Encoding.UTF8.GetBytes(SigningKey));
        var settings = new SettingsStore { ["Token"] = CommConnectionsHelper.GenerateToken("device-1") };
        var connections = new XdsConnectionManager(NullLogger<XdsConnectionManager>.Instance, new ServiceChannelFactoryWrapper(),
            Options.Create(new CommConnectionOptions { DelayMilliseconds = 200 }),
            Options.Create(new ConnectionOptions { ServerAddresses = $"127.0.0.1:{_port}", ComponentId = _instance.ComponentId.ToString() }),
            Options.Create(new MobiControlPdbDeviceOptions { DeviceId = "device-1" }), settings, new Log4NetLogWriter());
        var streams = new CameraStreamManager(NullLogger<CameraStreamManager>.Instance, NullLoggerFactory.Instance,
            new SharpRtspStreamSessionFactory(NullLoggerFactory.Instance), null, new CameraMovementService(NullLogger<CameraMovementService>.Instance));
        var agent = new VideoAgentBackgroundService(NullLogger<VideoAgentBackgroundService>.Instance,
            new XvaServerChannel(NullLogger<XvaServerChannel>.Instance, connections, streams, null), connections);
        var registered = new TaskCompletionSource<bool>();
        connections.OnServiceConnectionChanged += (_, up) => registered.TrySetResult(up);

        await agent.StartAsync(CancellationToken.None);
        try
        {
            Assert.True(await registered.Task.WaitAsync(Limit));
            var result = await _manager.StartCameraStreamAsync(_instance.ComponentId, 7).WaitAsync(Limit);

            Assert.True(_database.Inserted.IsRunning);
            Assert.Equal(StreamSetupEventCode.FailedToCreateStream, Assert.Single(result.Events).Code);
        }
        finally
        {
            await agent.StopAsync(CancellationToken.None);
        }
    }

    private async Task<(Dratavo.Comm.Protocol.ICommConnection Connection, RegisterResponse Response)> RegisterAgentAsync()
    {
        CommConnectionsHelper.InitializeSigningKey(System.Text.Encoding.UTF8.GetBytes(SigningKey));
        var connection = await _agent.ConnectAsync("127.0.0.1", _port, null, true, 5000);
        var response = await connection.CreateChannel<IXvaClientChannel>().Register(_instance, 0, CommConnectionsHelper.GenerateToken("device-1"), "device-1").WaitAsync(Limit);
        return (connection, response);
    }

    private sealed class TestCommServer : ICommServer
    {
        public Server Server { get; } = new Server(false);

        public event EventHandler<IConnection> OnConnectionClosed;

        public void Start(CommServerConfig config)
        {
            Server.Configuration.LocalCertificate = Certificate;
            Server.Protocol.OnConnectionClosed += (sender, link) => OnConnectionClosed?.Invoke(sender, link);
            Server.Protocol.Start();
            Server.Start(new[] { new IPEndPoint(IPAddress.Loopback, config.Port) });
        }

        public void Stop()
        {
            Server.Dispose();
        }
    }

    private sealed class AgentChannel : IXvaServerChannel
    {
        public Task<StreamSetupResult> StartStreamAsync(int streamId) => Task.FromResult(new StreamSetupResult { XvaStreamId = streamId });

        public Task<StreamSetupResult> PrepareStreamAsync(CameraInfo cameraInfo, StreamParameters streamParameters) => throw new NotSupportedException();

        public Task StopStreamAsync(int streamId) => throw new NotSupportedException();

        public Task<List<CameraInfo>> DiscoverCamerasAsync() => throw new NotSupportedException();

        public Task ChangeStreamAsync(int streamId, StreamParameters streamParameters) => throw new NotSupportedException();

        public Task MoveCameraAsync(int streamId, CameraMoveType moveType) => throw new NotSupportedException();

        public Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId) => throw new NotSupportedException();

        public Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId) => throw new NotSupportedException();
    }

    private sealed class FakeXvaInstanceDataProvider : IXvaInstanceDataProvider
    {
        public XvaInstanceData Inserted { get; private set; }

        public TaskCompletionSource<(XvaInstanceData, XvaInstanceDataColumns)> Updated { get; } = new TaskCompletionSource<(XvaInstanceData, XvaInstanceDataColumns)>();

        public Task<XvaInstanceData> GetByComponentIdAsync(Guid componentId, CancellationToken cancellationToken) => Task.FromResult<XvaInstanceData>(null);

        public Task<int> InsertAsync(XvaInstanceData value, CancellationToken cancellationToken)
        {
            value.Id = 1;
            Inserted = value;
            return Task.FromResult(1);
        }

        public void Update(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns) => Updated.TrySetResult((new XvaInstanceData { IsRunning = value.IsRunning }, ignoreColumns));

        public ICollection<XvaInstanceData> GetAll() => throw new NotSupportedException();

        public Task<IEnumerable<XvaInstanceData>> GetAllAsync(CancellationToken cancellationToken) => throw new NotSupportedException();

        public XvaInstanceData Get(int? id) => throw new NotSupportedException();

        public Task<XvaInstanceData> GetAsync(int? id, CancellationToken cancellationToken) => throw new NotSupportedException();

        public void Insert(XvaInstanceData value) => throw new NotSupportedException();

        public Task<int> UpdateAsync(XvaInstanceData value, XvaInstanceDataColumns ignoreColumns, CancellationToken cancellationToken) => throw new NotSupportedException();

        public void Delete(int? id) => throw new NotSupportedException();

        public Task<int> DeleteAsync(int? id, CancellationToken cancellationToken) => throw new NotSupportedException();

        public XvaInstanceData GetByComponentId(string componentId) => throw new NotSupportedException();

        public void ClearRunningStatus() => throw new NotSupportedException();

        public Task ClearRunningStatusAsync(CancellationToken cancellationToken) => throw new NotSupportedException();
    }

    private sealed class SettingsStore : Dictionary<string, string>, IConnectionSettingsStore
    {
        public string GetValue(string valueName) => TryGetValue(valueName, out var value) ? value : null;

        public void SetValue(string valueName, string value) => this[valueName] = value;
    }
}
