using System.Text.Json;
using Microsoft.Extensions.Logging.Abstractions;
using SolvaVik.Classes;
using SolvaVik.Enums;
using SolvaVik.Interfaces;
using SolvaVik.Models;
using Xunit;

namespace Backend.Tests.DesktopApps;

// The chat client's relay between its pipe "dorriro-mellerex-pipe" and the web client. The pipe server
// itself builds a Windows ACL and WPF hosts the web client, so neither runs here: the pipe is faked at
// IChatPipeServer and the web client's handler is what MainWindow sets as ExecuteRequest.
public class SolvaVikPipeRelayTests
{
    private sealed class FakePipe : IChatPipeServer
    {
        public event EventHandler<string> AgentMessageRecievedEvent;
        public event EventHandler AgentConnectionStatusChangedEvent;
        public bool IsConnected { get; set; } = true;
        public List<object> Sent { get; } = new();
        public IAsyncResult Start() => null;
        public ValueTask Stop() => ValueTask.CompletedTask;
        public Task Send<T>(T msg) { Sent.Add(msg); return Task.CompletedTask; }
        public void Receive(object message) => AgentMessageRecievedEvent?.Invoke(this, JsonSerializer.Serialize(message));
        public void Drop() { IsConnected = false; AgentConnectionStatusChangedEvent?.Invoke(this, EventArgs.Empty); }
    }

    private sealed class FakeNetwork : INetworkStatusService
    {
        public NetworkStatus CurrentStatus { get; } = new() { IsConnected = true };
        public void UpdateNetworkStatus() { }
        public event EventHandler NetworkStatusChanged { add { } remove { } }
    }

    private static AgentCommHandler Create(FakePipe pipe, List<WebMessage> toWebClient) =>
        new(pipe, NullLogger<AgentCommHandler>.Instance, new FakeNetwork()) { ExecuteRequest = toWebClient.Add };

    [Fact]
    public void MuxMessageFromPipe_ReachesWebClientHandler_AndItsReplyGoesBackToThePipe()
    {
        var pipe = new FakePipe();
        var toWebClient = new List<WebMessage>();
        var handler = Create(pipe, toWebClient);

        pipe.Receive(new WebMessage { Type = WebMessageType.ToClientMux, Payload = "{\"sub\":\"chat\",\"text\":\"hi\"}" });
        var received = Assert.Single(toWebClient);
        Assert.Equal(WebMessageType.ToClientMux, received.Type);
        Assert.Equal("{\"sub\":\"chat\",\"text\":\"hi\"}", received.Payload);

        var reply = new WebMessage { Type = WebMessageType.ToAgentMux, Payload = "{\"sub\":\"chat\",\"text\":\"hello\"}" };
        handler.Send(reply);
        Assert.Same(reply, Assert.Single(pipe.Sent));
    }

    [Fact]
    public void CommStatusMessages_AreNotRelayed_AndSetConnectedUntilThePipeDrops()
    {
        var pipe = new FakePipe();
        var toWebClient = new List<WebMessage>();
        var handler = Create(pipe, toWebClient);
        var changes = 0;
        handler.AgentConnectionStatusChangedEvent += (_, _) => changes++;

        Assert.False(handler.IsConnected);
        pipe.Receive(new WebMessage { Type = WebMessageType.CommConnected });
        pipe.Receive(new WebMessage { Type = WebMessageType.CommConnected });
        Assert.True(handler.IsConnected);
        Assert.Equal(1, changes);

        pipe.Drop();
        Assert.False(handler.IsConnected);
        Assert.Equal(2, changes);
        Assert.Empty(toWebClient);
    }
}
