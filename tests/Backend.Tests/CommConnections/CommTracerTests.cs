using System.Net;
using Dratavo.Comm;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.CommConnections.Common.Tracer;
using Dratavo.MobiControl.DataTypes;
using Xunit;
using static Backend.Tests.CommConnections.CommPeers;

namespace Backend.Tests.CommConnections;

public interface ITracedService
{
    Task Ping();
}

/// <summary>
/// The tracer settings manager feeds the settings read from the database to the debug handler of a
/// comm server, which then copies the traffic to a tracer that gave the passcode.
/// </summary>
public class CommTracerTests : IDisposable
{
    private readonly int _port = FreePort();
    private readonly Service _server = new Service();
    private readonly CommEnvironment _tracerEnvironment = new CommEnvironment { Configuration = { Ssl = true } };
    private readonly TaskCompletionSource<CommDebugMsg> _traced = new TaskCompletionSource<CommDebugMsg>();
    private readonly FakeTracerSettings _settings = new FakeTracerSettings
    {
        Current = new DorriroCommTracerSettings
        {
            ValidFromUtc = DateTime.UtcNow.AddHours(-1),
            ValidToUtc = DateTime.UtcNow.AddHours(1),
            Passcode = "pass",
            XdsDebugLevel = CommDebugLevel.Allowed,
            LandanixDebugLevel = CommDebugLevel.NotAllowed
        }
    };

    private readonly CommTracerSettingsManager _manager;

    public CommTracerTests()
    {
        _manager = new CommTracerSettingsManager(new DebugHandler(), _settings, DebuggableCommConnection.Server);
        ((MessageProtocolHandler)_server.Configuration.Protocol).DebugHandler = _manager.DebugHandler;
        _server.Configuration.Ssl = true;
        _server.Configuration.LocalCertificate = Certificate;
        _server.Start(new[] { new IPEndPoint(IPAddress.Loopback, _port) });
        ((MessageProtocolHandler)_tracerEnvironment.Configuration.Protocol).Queue.Preprocessor += message =>
        {
            if (message is CommDebugMsg { Command: CommDebugMsg.DebugCommand.Trace or CommDebugMsg.DebugCommand.WebSocketData } traced)
            {
                _traced.TrySetResult(traced);
            }
        };
    }

    public void Dispose()
    {
        _tracerEnvironment.Dispose();
        _server.Dispose();
    }

    [Fact]
    public async Task TracerWithThePasscodeRecordsTheMessagesOfAConnection()
    {
        _manager.Refresh();

        Assert.Equal(CommDebugMsg.DebugCommand.Accepted, await AttachTracerAsync("pass", CommDebugMsg.DebugFlags.Inbound));
        using var peer = new CommEnvironment { Configuration = { Ssl = true } };
        var connection = await peer.ConnectAsync("127.0.0.1", _port, timeoutMilliseconds: 5000);
        // No service answers this interface: the call fails, but its message is traced.
        await Assert.ThrowsAsync<InvalidOperationException>(() => connection.CreateChannel<ITracedService>().Ping().WaitAsync(Limit));

        var traced = await _traced.Task.WaitAsync(Limit);
        Assert.Equal(CommDebugMsg.DebugCommand.Trace, traced.Command);
        Assert.Contains("RemoteCall", traced.Message);
    }

    [Fact]
    public void SettingsApplyTheLevelOfTheConnectionKindTheManagerServes()
    {
        var landanix = new CommTracerSettingsManager(new DebugHandler(), _settings);

        _manager.Refresh();
        landanix.Refresh();

        Assert.Equal((int)CommDebugLevel.Allowed, _manager.DebugHandler.DebugLevel);
        Assert.Equal((int)CommDebugLevel.NotAllowed, landanix.DebugHandler.DebugLevel);
        Assert.Equal("pass", landanix.DebugHandler.TracerAuthSettings.Passcode);
    }

    [Fact]
    public async Task WebSocketPayloadGoesToTheTracerUntilThePasscodeExpires()
    {
        _manager.Refresh();
        Assert.Equal(CommDebugMsg.DebugCommand.Refused, await AttachTracerAsync("wrong", CommDebugMsg.DebugFlags.WsReceived));
        Assert.Equal(CommDebugMsg.DebugCommand.Accepted, await AttachTracerAsync("pass", CommDebugMsg.DebugFlags.WsReceived));
        var webSocket = new WebSocketConnection(_server.Configuration);

        _manager.LogWsToTracer("{\"typ\":\"Ping\"}", CommDebugMsg.DebugFlags.WsReceived, webSocket);
        var traced = await _traced.Task.WaitAsync(Limit);
        _settings.Current = new DorriroCommTracerSettings { ValidFromUtc = DateTime.UtcNow.AddHours(-2), ValidToUtc = DateTime.UtcNow.AddHours(-1), Passcode = "pass", XdsDebugLevel = CommDebugLevel.Allowed };
        _manager.Refresh();
        _manager.LogWsToTracer("{\"typ\":\"Late\"}", CommDebugMsg.DebugFlags.WsReceived, webSocket);

        Assert.Equal((CommDebugMsg.DebugCommand.WebSocketData, "{\"typ\":\"Ping\"}"), (traced.Command, traced.Message));
        Assert.False(_manager.DebugHandler.IsActive);
        Assert.Null(_manager.DebugHandler.DebugConnection);
    }

    private async Task<CommDebugMsg.DebugCommand> AttachTracerAsync(string passcode, CommDebugMsg.DebugFlags flags)
    {
        var tracer = await _tracerEnvironment.ConnectAsync("127.0.0.1", _port, timeoutMilliseconds: 5000);
        var start = new CommDebugMsg { Command = CommDebugMsg.DebugCommand.Start, Message = passcode, Flags = flags };
        return ((CommDebugMsg)await tracer.SendRequestAsync(start, 5000)).Command;
    }
}
