using Xunit;
using System.Net.WebSockets;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.TestHost;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Unity;
using Unity.Microsoft.DependencyInjection;
using Backend.Tests.SelfHost;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.Framework.Client.Connection;
using Dratavo.DorriRo.Framework.Client.Providers;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Database;
using Dratavo.DorriRo.Framework.CommConnections.XvaServer.Models;
using Dratavo.DorriRo.Framework.Core.Configuration;
using Dratavo.DorriRo.Framework.Core.Cryptography;
using Dratavo.DorriRo.Framework.Messaging;
using Dratavo.DorriRo.Framework.Messaging.Configuration;
using Dratavo.DorriRo.Framework.RestApi.Providers;
using Dratavo.DorriRo.Framework.RestApi.Security;
using Dratavo.DorriRo.Framework.Security;
using Dratavo.DorriRo.Framework.Security.Clients;
using Dratavo.DorriRo.Framework.Security.Models;
using Dratavo.DorriRo.Framework.Security.Providers;
using Dratavo.DorriRo.Framework.Session.Model;
using Dratavo.DorriRo.Framework.Session.Services;
using Dratavo.DorriRo.LocationService.Database.Access.Cameras;
using Dratavo.DorriRo.LocationService.Framework.Contracts.Cameras;
using Dratavo.DorriRo.Service.CameraStreaming;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm;
using Dratavo.DorriRo.Service.CameraStreaming.Models.Messages.Comm.VideoAgentSubMessages;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Host = Dratavo.DorriRo.Framework.SelfHost.Host;
using StartupBase = Dratavo.DorriRo.Framework.SelfHost.StartupBase;

namespace Backend.Tests.CameraStreaming;

/// <summary>
/// The camera-streaming service as the host starts it: a browser on the camera-stream WebSocket
/// and a faked video-agent connection manager (the agent side of 102). The service's filters read
/// the feature toggles on each request.
/// </summary>
[Collection("FeatureToggles")]
public sealed class CameraStreamingTests : IDisposable
{
    private readonly Guid _agentId = Guid.NewGuid();
    private readonly Guid _cameraId = Guid.NewGuid();
    private readonly List<(Guid Agent, int Stream)> _stopped = new();
    private readonly TestServerHost _web = new();
    private IStreamFrameListener _listener;

    public CameraStreamingTests()
    {
        var container = _web.Container;
        container.RegisterInstance(FakeOf.Create<ISessionService>(("GetSession", (_, _) => Task.FromResult(FakeOf.Create<IXSightSession>(("IsValid", (_, _) => true))))));
        container.RegisterInstance(FakeOf.Create<IXvaInstanceDataProvider>(
            ("ClearRunningStatus", (_, _) => null),
            ("GetAsync", (_, args) => Task.FromResult(new XvaInstanceData { Id = (int)args[0], ComponentId = _agentId, HostName = "agent" }))));
        container.RegisterInstance(FakeOf.Create<IXvaConnectionManager>(
            ("add_OnConnectionClosed", (_, _) => null),
            ("RegisterFrameListener", (_, args) => _listener = (IStreamFrameListener)args[0]),
            ("PrepareCameraStreamAsync", (_, _) => Task.FromResult(new StreamSetupResult { XvaStreamId = 7, VideoEncoding = FrameEncoding.H264IDR })),
            ("StopCameraStreamAsync", (_, args) => { lock (_stopped) { _stopped.Add(((Guid)args[0], (int)args[1])); } return Task.CompletedTask; })));
        var cameras = FakeOf.Create<ICameraRepository>(("GetById", (_, args) => Task.FromResult(
            (Guid)args[0] == _cameraId ? new Camera { Id = _cameraId, XcsId = 3, Name = "door", ConnectionInfo = new List<CameraConnection>() } : null)));

        // The cameras come from the location database.
        _web.Start(null, new StartupBase[] { new Startup() }, services => services.AddSingleton(cameras))
            .Services["cameraStreaming"].StartService(container);
    }

    public void Dispose()
    {
        _web.Dispose();
    }

    [Fact]
    public async Task CameraStream_BrowserGetsTheFramesTheVideoAgentSends()
    {
        using var browser = await ConnectBrowserAsync();
        await SendAsync(browser, new InitStreamMuxSubMessage { DeviceId = _cameraId }, 5);

        var reply = new CameraMuxMessage();
        reply.Deserialize(await ReceiveAsync(browser));
        var init = Assert.IsType<InitStreamMuxSubMessage>(reply.MuxSubMessage);
        Assert.Equal("ok", init.Status);
        Assert.Equal(5, reply.Sequence);
        Assert.True(reply.IsResponse);
        Assert.Equal(FrameEncoding.H264IDR, init.VideoEncoding);

        // The agent sends a frame of its stream 7; the browser gets it under the stream id it was given.
        await _listener.ProcessStreamFrame(_agentId, new StreamFrameMessage { Id = 1, StreamId = 7, Encoding = FrameEncoding.H264IDR, Data = new byte[] { 1, 2, 3 } });
        var frame = new StreamFrameMessage();
        frame.Deserialize(await ReceiveAsync(browser));
        Assert.Equal((byte)init.StreamId, frame.StreamId);
        Assert.Equal(new byte[] { 1, 2, 3 }, frame.Data.Value.ToArray());

        // Frames of a stream no browser opened are not relayed.
        await _listener.ProcessStreamFrame(_agentId, new StreamFrameMessage { Id = 2, StreamId = 8, Data = new byte[] { 9 } });
        await _listener.ProcessStreamFrame(_agentId, new StreamFrameMessage { Id = 3, StreamId = 7, Data = new byte[] { 4 } });
        frame.Deserialize(await ReceiveAsync(browser));
        Assert.Equal(3u, frame.Id);
    }

    [Fact]
    public async Task CameraStream_AnotherAgentsStreamOfTheSameNumberIsNotRelayed()
    {
        using var browser = await ConnectBrowserAsync();
        await SendAsync(browser, new InitStreamMuxSubMessage { DeviceId = _cameraId }, 1);
        await ReceiveAsync(browser);

        await _listener.ProcessStreamFrame(Guid.NewGuid(), new StreamFrameMessage { Id = 1, StreamId = 7, Data = new byte[] { 9 } });
        await _listener.ProcessStreamFrame(_agentId, new StreamFrameMessage { Id = 2, StreamId = 7, Data = new byte[] { 4 } });
        var frame = new StreamFrameMessage();
        frame.Deserialize(await ReceiveAsync(browser));
        Assert.Equal(2u, frame.Id);
    }

    [Fact]
    public async Task CameraStream_UnknownCameraGetsNoStream()
    {
        using var browser = await ConnectBrowserAsync();
        await SendAsync(browser, new InitStreamMuxSubMessage { DeviceId = Guid.NewGuid() }, 1);
        await SendAsync(browser, new InitStreamMuxSubMessage { DeviceId = _cameraId }, 2);

        // Only the known camera's request is answered.
        var reply = new CameraMuxMessage();
        reply.Deserialize(await ReceiveAsync(browser));
        Assert.Equal(2, reply.Sequence);
    }

    [Fact]
    public async Task CameraStream_PlayingAStreamThatWasNotSetUpIsAnsweredWithAnError()
    {
        using var browser = await ConnectBrowserAsync();
        await SendAsync(browser, new PlayStreamMuxSubMessage { StreamId = 42 }, 3);

        var reply = new CameraMuxMessage();
        reply.Deserialize(await ReceiveAsync(browser));
        Assert.Equal(3, reply.Sequence);
        Assert.Equal("error", Assert.IsType<PlayStreamMuxSubMessage>(reply.MuxSubMessage).Status);
    }

    [Fact]
    public async Task CameraStream_ClosingTheBrowserStopsTheAgentStream()
    {
        var browser = await ConnectBrowserAsync();
        await SendAsync(browser, new InitStreamMuxSubMessage { DeviceId = _cameraId }, 1);
        await ReceiveAsync(browser);

        await browser.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "bye", CancellationToken.None);
        browser.Dispose();

        for (var i = 0; i < 100 && _stopped.Count == 0; i++)
        {
            await Task.Delay(50);
        }

        Assert.Equal(new[] { (_agentId, 7) }, _stopped);
    }

    private async Task<WebSocket> ConnectBrowserAsync()
    {
        var client = _web.Server.CreateWebSocketClient();
        client.SubProtocols.Add("camera-streaming-v1");
        var token = _web.Tokens.GenerateHelpDeskToken(new ClaimsIdentity(new[] { new Claim("UserId", Guid.NewGuid().ToString()) }), 600);
        client.ConfigureRequest = request => request.Headers["Authorization"] = "Bearer " + token;
        return await client.ConnectAsync(new Uri(_web.Server.BaseAddress, "dorriro/cameraStreaming/camera-stream"), CancellationToken.None);
    }

    private static async Task SendAsync(WebSocket socket, CameraMuxSubMessage body, int sequence)
    {
        using var frame = new MemoryStream();
        new CameraMuxMessage { MuxSubMessage = body, Sequence = sequence, Flags = MessageFlags.Request }.Serialize(frame);
        await socket.SendAsync(frame.ToArray(), WebSocketMessageType.Binary, true, CancellationToken.None);
    }

    private static async Task<MemoryStream> ReceiveAsync(WebSocket socket)
    {
        using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(10));
        var message = new MemoryStream();
        var buffer = new byte[8192];
        WebSocketReceiveResult result;
        do
        {
            result = await socket.ReceiveAsync(buffer, timeout.Token);
            message.Write(buffer, 0, result.Count);
        }
        while (!result.EndOfMessage);

        message.Position = 0;
        return message;
    }
}

/// <summary>
/// The buffer that holds an agent stream's MP4 containers until they are relayed.
/// </summary>
public class CameraStreamBufferTests
{
    [Fact]
    public void Buffer_HandsOutEachStreamsContainersOnceUntilUnblocked()
    {
        var buffer = new CameraStreamBuffer();
        var agent = Guid.NewGuid();
        buffer.Add(new StreamContainer { XvaId = agent, StreamId = 1, Container = new Mp4Container(new byte[] { 1 }, VideoFrameEncoding.H264IDR, 1) });
        buffer.Add(new StreamContainer { XvaId = agent, StreamId = 1, Container = new Mp4Container(new byte[] { 2 }, VideoFrameEncoding.H264NonIDR, 2) });

        var batch = Assert.Single(buffer.GetFreeItemsAndBlock().ToList());
        Assert.Equal(new[] { 1, 2 }, batch.Items.Select(c => c.ContainerId));

        // While the stream is blocked its new containers wait.
        buffer.Add(new StreamContainer { XvaId = agent, StreamId = 1, Container = new Mp4Container(new byte[] { 3 }, VideoFrameEncoding.H264NonIDR, 3) });
        Assert.Empty(buffer.GetFreeItemsAndBlock());

        buffer.Unblock(agent, 1);
        Assert.Equal(3, Assert.Single(Assert.Single(buffer.GetFreeItemsAndBlock().ToList()).Items).ContainerId);
    }

    [Fact]
    public void Buffer_DefaultEncodingContainerDropsTheWaitingOnes()
    {
        var buffer = new CameraStreamBuffer();
        var agent = Guid.NewGuid();
        buffer.Add(new StreamContainer { XvaId = agent, StreamId = 1, Container = new Mp4Container(new byte[] { 1 }, VideoFrameEncoding.H264NonIDR, 1) });
        buffer.Add(new StreamContainer { XvaId = agent, StreamId = 1, Container = new Mp4Container(new byte[] { 2 }, VideoFrameEncoding.defaultEncoding, 2) });

        Assert.Equal(2, Assert.Single(Assert.Single(buffer.GetFreeItemsAndBlock().ToList()).Items).ContainerId);
    }
}
