using System.Collections.Concurrent;
using System.Text.Json;
using Application.Core.Comm.Contracts.DeviceMux;
using Backend.Tests.CommConnections;
using Dratavo.MobiControl.DataTypes;
using Landanix.Contracts;
using Landanix.Contracts.Messages.FindDeviceMessages;
using Xunit;

namespace Backend.Tests.IdaServer;

/// <summary>
/// The back end's calls through channels to the server's live view and find device services, and
/// what comes back to it. The server checks a back end's host id with landanix_CheckXds on SQL
/// Server; without it these tests turn disable_authentication on while they run.
/// </summary>
[Collection(nameof(IdaServerCollection))]
public class BackEndRpcTests : IDisposable
{
    private readonly IdaServerFixture _server;
    private readonly BackEndLiveView _liveView = new();

    public BackEndRpcTests(IdaServerFixture server)
    {
        _server = server;
        _server.SetServerSetting("disable_authentication", "true");
        // The back end's own live view service, which the server calls back (165 registers it).
        ServiceChannelFactory.RegisterService<ILiveViewXdsService>(_liveView);
    }

    public void Dispose() => _server.SetServerSetting("disable_authentication", "false");

    [Fact]
    public async Task ForwardToPridara_ReachesTheDevice_OnlyWhenItIsConnectedHere()
    {
        using var agent = await _server.ConnectAgent("dev-rpc", IdaServerFixture.TokenFor("dev-rpc"));
        var (backEnd, connection) = await _server.ConnectBackEnd();
        using var _ = backEnd;
        var findDevice = connection.CreateChannel<IFindDeviceLandanixService>();
        var arrived = agent.NextMux();

        Assert.True(findDevice.ForwardToPridara("""{"typ":"FindHuntBegin","mode":"req","sId":3}""", "dev-rpc"));
        Assert.False(findDevice.ForwardToPridara("""{"typ":"FindHuntBegin","mode":"req","sId":3}""", "dev-elsewhere"));

        var mux = await arrived;
        Assert.Equal(DeviceMuxMessageKind.FD_MSG, mux.MessageType);
        Assert.Equal("FindHuntBegin", FindDeviceBaseMessage.FromJson(mux.Payload.Value).Type);
    }

    [Fact]
    public async Task BackEndThatDidNotRegister_IsRefusedAndDropped()
    {
        using var backEnd = new Dratavo.Comm.CommEnvironment();
        backEnd.Configuration.Ssl = true;
        var connection = await backEnd.ConnectAsync("127.0.0.1", _server.Port, null, true, 5000);

        Assert.ThrowsAny<Exception>(() => connection.CreateChannel<IFindDeviceLandanixService>().ForwardToPridara("{}", "dev-any"));
        Assert.False(await CommPeers.WaitFor(() => connection.DataLink.IsConnected, connected => !connected));
    }

    [Fact]
    public async Task LiveViewStart_GoesToTheSessionsDevices_AndTheirFeedComesBack()
    {
        using var agent = await _server.ConnectAgent("dev-live", IdaServerFixture.TokenFor("dev-live"));
        using var oldAgent = await _server.ConnectAgent("dev-old", IdaServerFixture.TokenFor("dev-old"), build: 249999999);
        _server.SessionDevices.AddRange(["dev-live", "dev-old"]);
        var (backEnd, connection) = await _server.ConnectBackEnd();
        using var _ = backEnd;
        var start = agent.NextMux();
        var notForOld = oldAgent.NextMux(1000);

        connection.CreateChannel<ILiveViewLandanixService>().Process(
            """{"typ":"Start","mode":"req","status":"ok","sId":41,"state":"live","vId":1,"vName":"cpu","tLst":[{"tId":1,"dTyp":1,"fr":1,"disp":1}]}""");

        var mux = await start;
        Assert.Equal(DeviceMuxMessageKind.LIVE_VIEW_MSG, mux.MessageType);
        using (var json = JsonDocument.Parse(mux.Payload.Value))
        {
            Assert.Equal("Start", json.RootElement.GetProperty("typ").GetString());
            Assert.Equal(41, json.RootElement.GetProperty("sId").GetInt32());
        }

        // Agents older than build 250000000 get no live view.
        Assert.Null(await notForOld);

        agent.SendMux(DeviceMuxMessageKind.LIVE_VIEW_MSG,
            """{"typ":"Feed","mode":"notify","sId":41,"state":"live","devLst":[{"dId":"dev-live","tLst":[{"tId":1,"vLst":[{"v":12}]}]}]}""");

        var (sessionId, feed) = await _liveView.Feeds.Task.WaitAsync(TimeSpan.FromSeconds(10));
        Assert.Equal(41, sessionId);
        Assert.Contains("\"v\":12", feed);
    }

    [Fact]
    public async Task ApiViewStartedAgain_SendsTheDevicesResultsAgain()
    {
        using var agent = await _server.ConnectAgent("dev-api", IdaServerFixture.TokenFor("dev-api"));
        _server.SessionDevices.Add("dev-api");
        var (backEnd, connection) = await _server.ConnectBackEnd();
        using var _ = backEnd;
        var liveView = connection.CreateChannel<ILiveViewLandanixService>();
        const string start = """{"typ":"Start","mode":"req","status":"ok","sId":43,"state":"live","vId":1,"vName":"cpu","vTyp":10,"time":3000,"tLst":[{"tId":1,"dTyp":1,"fr":1,"disp":1}]}""";

        // The first view gets no reply from the device, so its (empty) results go out when its time is up.
        liveView.Process(start);
        Assert.Single(await CommPeers.WaitFor(() => _liveView.SessionFeeds(43), feeds => feeds.Length == 1));

        var started = agent.NextMux();
        liveView.Process(start);
        Assert.NotNull(await started);
        agent.SendMux(DeviceMuxMessageKind.LIVE_VIEW_MSG,
            """{"typ":"Feed","mode":"resp","sId":43,"state":"live","devLst":[{"dId":"dev-api","tLst":[{"tId":1,"vLst":[{"v":7}]}]}]}""");

        var feeds = await CommPeers.WaitFor(() => _liveView.SessionFeeds(43), f => f.Length == 2);
        Assert.Equal(2, feeds.Length);
        Assert.Contains("\"v\":7", feeds[1]);
    }

    [Fact]
    public async Task FindDeviceMessagesTheServerDoesNotAnswer_GoToTheBackEnd_AndAnswersToASessionToAllOfIt()
    {
        using var agent = await _server.ConnectAgent("dev-hunter", IdaServerFixture.TokenFor("dev-hunter"));
        var (backEnd, connection) = await _server.ConnectBackEnd();
        using var _ = backEnd;
        var findDevice = new BackEndFindDevice();
        ServiceChannelFactory.RegisterService<IFindDeviceXdsService>(findDevice);
        connection.CreateChannel<IFindDeviceLandanixService>().Register(7);

        agent.SendMux(DeviceMuxMessageKind.FD_MSG, """{"typ":"FindHuntGetSessLst","mode":"req","sId":0,"dId":"dev-hunter"}""");
        agent.SendMux(DeviceMuxMessageKind.FD_MSG, """{"typ":"FindHuntGetSessLst","mode":"resp","sId":5,"dId":"dev-hunter"}""");

        // A request goes to one back end; an answer to a session goes to every back end and, when
        // none takes it, to one of them again with force.
        var calls = await CommPeers.WaitFor(() => findDevice.Calls.ToArray(), c => c.Length >= 3);
        Assert.Equal([("req", false), ("resp", false), ("resp", true)],
            calls.Select(c => (FindDeviceBaseMessage.FromJson(c.Payload).Mode, c.Force)));
    }

    private sealed class BackEndFindDevice : IFindDeviceXdsService
    {
        public ConcurrentQueue<(string Payload, bool Force)> Calls { get; } = new();

        public Task<bool> Process(string findDevicePayload, bool forceExecution = false)
        {
            Calls.Enqueue((findDevicePayload, forceExecution));
            return Task.FromResult(false);
        }

        public bool Forward(string findDevicePayload, string deviceId) => false;

        public Task<MapCredentials> GetMapCredentials() => Task.FromResult<MapCredentials>(null);
    }

    private sealed class BackEndLiveView : ILiveViewXdsService
    {
        public TaskCompletionSource<(int SessionId, string Payload)> Feeds { get; } = new(TaskCreationOptions.RunContinuationsAsynchronously);

        private readonly ConcurrentQueue<(int SessionId, string Payload)> _allFeeds = new();

        public string[] SessionFeeds(int sessionId) => _allFeeds.Where(f => f.SessionId == sessionId).Select(f => f.Payload).ToArray();

        public Task Process(string liveViewPayload) => Task.CompletedTask;

        public Task Feed(int sessionId, string liveViewPayload)
        {
            _allFeeds.Enqueue((sessionId, liveViewPayload));
            Feeds.TrySetResult((sessionId, liveViewPayload));
            return Task.CompletedTask;
        }

        public void UpdateLiveViewFlags(string deviceId, int summaryFlag, IEnumerable<int> sessionIds)
        {
        }
    }
}
