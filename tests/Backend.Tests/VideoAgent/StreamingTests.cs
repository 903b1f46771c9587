using System.Net;
using CameraStandIn;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.RTSP;
using Dratavo.DorriRo.VideoAgent.RTSP.SharpRtsp;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.VideoAgent;

public class StreamingTests : IDisposable
{
    private readonly RtspCameraServer _camera = new("viewer", "secret");
    private readonly RecordingClientChannel _channel = new();
    private static readonly StreamParameters Parameters = new() { Resolution = new VideoResolution { Width = 320, Height = 240 } };

    public void Dispose() => _camera.Dispose();

    private IAdaptiveStreamSession CreateSession(string password) =>
        new SharpRtspStreamSessionFactory(NullLoggerFactory.Instance).CreateAdaptiveStreamSession(
            _channel.Context(),
            new MainAndPreviewUriProvider(NullLogger<MainAndPreviewUriProvider>.Instance, _camera.StreamUri, ""),
            new NetworkCredential("viewer", password),
            Parameters);

    [Fact]
    public async Task H264FromTheCameraIsSentAsFragmentedMp4Frames()
    {
        var session = CreateSession("secret");
        session.StreamId = 3;
        var setup = new StreamSetupResult();

        await session.SetUpAsync(setup).WaitAsync(TimeSpan.FromSeconds(10));
        session.Play();
        var deadline = DateTime.UtcNow.AddSeconds(10);
        while (_channel.Frames.Count < 3 && DateTime.UtcNow < deadline) await Task.Delay(50);
        await session.StopAsync();

        var frames = _channel.Frames.ToArray();
        Assert.True(setup.Result);
        Assert.Equal(FrameEncoding.H264, setup.VideoEncoding);
        Assert.True(frames.Length >= 3);
        Assert.Equal(new uint[] { 1, 2, 3 }, frames.Take(3).Select(f => f.Id));
        Assert.All(frames, f => Assert.Equal(3, f.StreamId));
        // The first frame is the key frame: init segment (ftyp, moov), then moof and mdat.
        Assert.Equal(FrameEncoding.H264, frames[0].Encoding);
        Assert.Equal(["ftyp", "moov", "moof", "mdat"], Boxes(frames[0].Data!.Value.ToArray()));
        // Later frames carry only a fragment.
        Assert.Equal(FrameEncoding.HVC, frames[1].Encoding);
        Assert.Equal(["moof", "mdat"], Boxes(frames[1].Data!.Value.ToArray()));
    }

    [Fact]
    public async Task WrongCameraPasswordFailsSetupAsNotAuthorised()
    {
        var session = CreateSession("wrong");
        var setup = new StreamSetupResult();

        await Assert.ThrowsAsync<IOException>(() => session.SetUpAsync(setup).WaitAsync(TimeSpan.FromSeconds(10)));

        Assert.False(setup.Result);
        Assert.Contains(setup.Events, e => e.Code == StreamSetupEventCode.NOT_AUTHORISED);
    }

    private static List<string> Boxes(byte[] data)
    {
        var boxes = new List<string>();
        for (var offset = 0; offset + 8 <= data.Length;)
        {
            var size = data[offset] << 24 | data[offset + 1] << 16 | data[offset + 2] << 8 | data[offset + 3];
            boxes.Add(System.Text.Encoding.ASCII.GetString(data, offset + 4, 4));
            offset += size;
        }

        return boxes;
    }
}
