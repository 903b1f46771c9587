using CameraStandIn;
using Dratavo.Comm.Protocol;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Comm.Server;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.VideoAgent;

public class AgentChannelTests : IDisposable
{
    private readonly RtspCameraServer _camera = new("viewer", "secret");
    private readonly RecordingClientChannel _backEnd = new();
    private readonly XvaServerChannel _agent;

    public AgentChannelTests()
    {
        var streams = new CameraStreamManager(NullLogger<CameraStreamManager>.Instance, NullLoggerFactory.Instance,
            new SharpRtspStreamSessionFactory(NullLoggerFactory.Instance), null, new CameraMovementService(NullLogger<CameraMovementService>.Instance));
        _agent = new XvaServerChannel(NullLogger<XvaServerChannel>.Instance, new OneServer(_backEnd.Context()), streams, null);
    }

    public void Dispose() => _camera.Dispose();

    private CameraInfo Camera(string rtspUri) => new()
    {
        Id = Guid.NewGuid(),
        ConnectionInfo = new CameraConnectionInfo { RtspConnectionInfo = new RtspConnectionInfo { MainStreamUri = rtspUri, Username = "viewer", Password = "secret" } }
    };

    private static StreamParameters Parameters => new() { IsFullscreen = true, Resolution = new VideoResolution { Width = 320, Height = 240 } };

    [Fact]
    public async Task PrepareStartAndStopAStreamFromAPlainRtspCamera()
    {
        var prepared = await _agent.PrepareStreamAsync(Camera(_camera.StreamUri), Parameters);
        var started = await _agent.StartStreamAsync(prepared.XvaStreamId);
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (_backEnd.Frames.IsEmpty && DateTime.UtcNow < deadline) await Task.Delay(50);
        await _agent.StopStreamAsync(prepared.XvaStreamId);
        await Task.Delay(300);
        var framesAtStop = _backEnd.Frames.Count;
        await Task.Delay(500);

        Assert.True(prepared.Result);
        Assert.Equal([StreamSetupEventCode.StreamSetupStart, StreamSetupEventCode.RTSP_CONNECT_SUCCESS], prepared.Events.Select(e => e.Code));
        Assert.Equal(FrameEncoding.H264, prepared.VideoEncoding);
        Assert.True(started.Result);
        Assert.Equal(StreamSetupEventCode.Success, Assert.Single(started.Events).Code);
        Assert.NotEqual(0, framesAtStop);
        Assert.All(_backEnd.Frames, f => Assert.Equal(prepared.XvaStreamId, f.StreamId));
        Assert.Equal(framesAtStop, _backEnd.Frames.Count);
    }

    [Fact]
    public async Task PrepareRejectsANonRtspUriAndStartOfAnUnknownStreamFails()
    {
        var prepared = await _agent.PrepareStreamAsync(Camera("http://127.0.0.1/main"), Parameters);
        var started = await _agent.StartStreamAsync(200);

        Assert.False(prepared.Result);
        Assert.Equal([StreamSetupEventCode.StreamSetupStart, StreamSetupEventCode.MediaStreamingUriInvalid, StreamSetupEventCode.FailedToCreateStream],
            prepared.Events.Select(e => e.Code));
        Assert.Equal(StreamSetupEventCode.FailedToCreateStream, Assert.Single(started.Events).Code);
    }

    private sealed class OneServer(XdsConnectionContext context) : IXdsConnectionManager
    {
        public event EventHandler<bool> OnServiceConnectionChanged;

        public void Start() => OnServiceConnectionChanged?.Invoke(this, true);

        public void Stop()
        {
        }

        public XdsConnectionContext GetConnection(ICommConnection connection) => context;
    }
}
