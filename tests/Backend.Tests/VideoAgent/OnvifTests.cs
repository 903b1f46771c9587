using CameraStandIn;
using Dratavo.DorriRo.VideoAgent.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.ONVIF.SOAP;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace Backend.Tests.VideoAgent;

public class OnvifTests : IAsyncLifetime
{
    private const string StreamUri = "rtsp://127.0.0.1:8554/main";
    private OnvifResponder _camera;

    public async Task InitializeAsync() => _camera = await OnvifResponder.StartAsync(StreamUri, "operator", "secret");

    public async Task DisposeAsync() => await _camera.DisposeAsync();

    private static OnvifClientFactory Factory() =>
        new(NullLogger<OnvifClientFactory>.Instance, NullLoggerFactory.Instance,
            new SoapClientBuilder(NullLogger<SoapClientBuilder>.Instance, NullLoggerFactory.Instance));

    [Fact]
    public async Task ClientFindsServicesAndTunesANewProfileForTheStreamUri()
    {
        var client = await Factory().CreateOnvifClientAsync(_camera.DeviceServiceUrl, "operator", "secret", false);
        var provider = new OnvifRtspUriProvider(NullLogger.Instance, client);

        var uri = await provider.GetStreamUriAsync(new StreamParameters { Resolution = new VideoResolution { Width = 1280, Height = 720 }, Quality = 5, FrameRate = 15 });

        Assert.True(client.MediaService.Capabilities.StreamingCapabilities.RtpTcp);
        Assert.True(client.PtzService.Capabilities.MoveStatus);
        Assert.Equal(new Uri(StreamUri), uri);
        // The unused encoder configuration was claimed for a new profile and set to the closest 16:9 size.
        Assert.Equal("dratavo_media_profile", provider.MediaProfile.token);
        Assert.Equal(("DRATAVO DorriRo Video Encoder Configuration", 1280, 720, 60), _camera.EncoderState("vec_2"));
        Assert.Equal("ptz_1", provider.MediaProfile.PTZConfiguration.token);
    }

    [Fact]
    public async Task ANewProfileTakesTheSizeOfTheRequestedAspectRatioEvenWhenTheFirstSizeIsCloserInWidth()
    {
        var client = await Factory().CreateOnvifClientAsync(_camera.DeviceServiceUrl, "operator", "secret", false);
        var provider = new OnvifRtspUriProvider(NullLogger.Instance, client);

        // 1600x1200 is 4:3; the camera offers 1920x1080 (16:9, closest width), 1280x720 and 640x480.
        await provider.GetStreamUriAsync(new StreamParameters { Resolution = new VideoResolution { Width = 1600, Height = 1200 }, Quality = 5, FrameRate = 15 });

        Assert.Equal(("DRATAVO DorriRo Video Encoder Configuration", 640, 480, 60), _camera.EncoderState("vec_2"));
    }

    [Fact]
    public async Task PtzMovesStopsAndReportsAllowedMoves()
    {
        var client = await Factory().CreateOnvifClientAsync(_camera.DeviceServiceUrl, "operator", "secret", false);
        var profile = (await client.MediaService.MediaClient.GetProfilesAsync(new SharpOnvifClient.Media.GetProfilesRequest())).Profiles[0];
        var movement = new CameraMovementService(NullLogger<CameraMovementService>.Instance);

        await movement.MoveCameraAsync(1, client.PtzService.PtzClient, profile, CameraMoveType.Right);
        await movement.MoveCameraAsync(1, client.PtzService.PtzClient, profile, CameraMoveType.Right);
        var allowed = await movement.StopCameraMovementAsync(client.PtzService.PtzClient, profile);

        Assert.Equal((1f, 0f, 0f), _camera.Position);
        Assert.False(_camera.Moving);
        // At the right pan limit and zoomed fully out: right and zoom-out are no longer allowed.
        Assert.False(allowed.Right);
        Assert.True(allowed.Left);
        Assert.True(allowed.Up);
        Assert.True(allowed.ZoomIn);
        Assert.False(allowed.ZoomOut);
    }

    [Fact]
    public async Task WrongPasswordIsRefusedByTheDevice()
    {
        // GetServices and GetCapabilities are both refused, so no client is made.
        var exception = await Assert.ThrowsAsync<InvalidOperationException>(() => Factory().CreateOnvifClientAsync(_camera.DeviceServiceUrl, "operator", "wrong", false));

        Assert.Equal("Failed to get services and capabilities from device", exception.Message);
    }
}
