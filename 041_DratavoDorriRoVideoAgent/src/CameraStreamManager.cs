/*
 * Manages camera video streams, each keyed by a numeric stream id. It builds an RTSP session
 * either through an ONVIF connection or from plain RTSP URIs, registers it in a dictionary, and
 * forwards its MP4 containers to a connection's channel. Callers call PrepareStreamAsync first,
 * which registers the session and starts the background forwarding loop, then StartStreamAsync to
 * play it. StopStreamSessionAsync removes the session and cancels the loop. Setup and start
 * failures are reported by adding event codes to the StreamSetupResult instead of being thrown to
 * the caller. PTZ calls look up the same session and pass it to the movement service only when the
 * ONVIF client and media profile show PTZ support.
 */
using System.Net;
using System.ServiceModel;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.RTSP;
using Dratavo.DorriRo.VideoAgent.RTSP.Implementation;

namespace Dratavo.DorriRo.VideoAgent;

public class CameraStreamManager : ICameraStreamManager
{
    private readonly ILogger<CameraStreamManager> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IStreamSessionFactory _streamSessionFactory;
    private readonly IOnvifClientFactory _onvifClientFactory;
    private readonly ICameraMovementService _cameraMovementService;

    /// <summary>
    /// Active sessions keyed by StreamId. An entry exists from SetUpCameraStreamAsync until
    /// StopStreamSessionAsync removes it. Every public method looks sessions up here, so an id that
    /// was never prepared, or was already stopped, is reported as not found.
    /// </summary>
    private readonly Dictionary<int, CameraStreamSessionContext> _cameraStreamSessions = [];

    public CameraStreamManager(ILogger<CameraStreamManager> logger,
        ILoggerFactory loggerFactory,
        IStreamSessionFactory streamSessionFactory,
        IOnvifClientFactory onvifClientFactory,
        ICameraMovementService cameraMovementService)
    {
        _logger = logger;
        _loggerFactory = loggerFactory;
        _streamSessionFactory = streamSessionFactory;
        _onvifClientFactory = onvifClientFactory;
        _cameraMovementService = cameraMovementService;
    }

    /// <summary>
    /// Builds and registers a session, sends the RTSP setup, then starts forwarding. The stream is
    /// not played until StartStreamAsync is called with the id written to XvaStreamId. Any failure
    /// adds FX4, on top of any more specific code the setup helpers already added, and unregisters
    /// the session if it was registered.
    /// </summary>
    public async Task PrepareStreamAsync(StreamSetupResult streamSetupResult,
        XdsConnectionContext xdsConnection,
        CameraInfo cameraInfo,
        StreamParameters streamParameters)
    {
        _logger.LogInformation("Creating new stream");
        CameraStreamSessionContext cameraStreamSession = null;
        try
        {
            cameraStreamSession = await SetUpCameraStreamAsync(streamSetupResult, cameraInfo, streamParameters);
            var rtspStreamSession = cameraStreamSession.StreamSession;

            await rtspStreamSession.SetUpAsync(streamSetupResult);

            // The forwarding loop runs in the background and is not awaited. The token given to
            // Task.Run only prevents the start if it is already cancelled; the loop itself watches
            // the same token to know when to exit.
            _ = Task.Run(() => ForwardContainers(cameraStreamSession, rtspStreamSession, xdsConnection), cameraStreamSession.CancellationTokenSource.Token);

            streamSetupResult.XvaStreamId = cameraStreamSession.StreamId;
        }
        catch (Exception exception)
        {
            _logger.LogWarning(exception, "Error creating new stream");
            streamSetupResult.AddEvent(StreamSetupEventCode.FX4);

            // This is null when SetUpCameraStreamAsync threw, in which case nothing was added to
            // the dictionary.
            if (cameraStreamSession != null)
            {
                await StopStreamSessionAsync(cameraStreamSession.StreamId);
            }
        }
    }

    /// <summary>
    /// On any play failure the session is stopped and removed, so the same id cannot be retried.
    /// NotSupportedException maps to FX2; every other exception maps to FX4.
    /// </summary>
    public async Task StartStreamAsync(StreamSetupResult streamSetupResult, int streamId)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not start stream session XVA#{StreamId}, not found in active sessions", streamId);
            streamSetupResult.AddEvent(StreamSetupEventCode.FX4);
            return;
        }

        try
        {
            _logger.LogInformation("Playing stream session XVA#{StreamId}", streamId);

            await cameraStreamSession.StreamSession.PlayAsync();

            _logger.LogInformation("Stream session XVA#{StreamId} started", streamId);

            streamSetupResult.AddEvent(StreamSetupEventCode.P01);
        }
        catch (NotSupportedException exception)
        {
            _logger.LogWarning(exception, "Stream contains media that we don't support");
            streamSetupResult.AddEvent(StreamSetupEventCode.FX2);

            await StopStreamSessionAsync(streamId);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error starting stream session");
            streamSetupResult.AddEvent(StreamSetupEventCode.FX4);

            await StopStreamSessionAsync(streamId);
        }
    }

    /// <summary>
    /// Runs until the session's token is cancelled or cleared, or the container channel completes.
    /// Each pass waits for at least one container, drains all that are ready, and sends them as one
    /// batch.
    /// </summary>
    private async Task ForwardContainers(CameraStreamSessionContext cameraStreamSession, IStreamSession rtspStreamSession, XdsConnectionContext xdsConnection)
    {
        try
        {
            // Because of ?. combined with == false, the loop also ends once StopStreamSessionAsync
            // has set CancellationTokenSource to null.
            while (cameraStreamSession.CancellationTokenSource?.IsCancellationRequested == false)
            {
                var containers = new List<Mp4Container>();

                // WaitToReadAsync returns false when the channel writer has completed, meaning no
                // more containers will arrive.
                if (!await rtspStreamSession.ContainerChannel.Reader.WaitToReadAsync(cameraStreamSession.CancellationTokenSource.Token))
                {
                    break;
                }
                var containersSkipped = 0;
                while (rtspStreamSession.ContainerChannel.Reader.TryRead(out var container))
                {
                    // A placeholder discards everything collected before it in this batch and is
                    // itself kept as the first item. For example, if A, B, placeholder P and C are
                    // read, A and B are dropped, containersSkipped becomes 2, and the batch sent
                    // is P, C.
                    if (container.Encoding == VideoFrameEncoding.H265SkippedFramesPlaceholder)
                    {
                        containersSkipped += containers.Count;
                        containers.Clear();
                    }

                    containers.Add(container);
                }

                if (containersSkipped > 0)
                {
                    _logger.LogDebug("Skipped containers {Skipped} for stream XVA#{StreamId}",
                        containersSkipped, cameraStreamSession.StreamId);
                }

                // When the data link is down the batch is dropped, not queued, and the loop moves
                // on to the next batch.
                if (xdsConnection.CommConnection.DataLink.IsConnected)
                {
                    _logger.LogTrace("Sending containers {ContainerIdFirst}-{ContainerIdLast} for stream XVA#{StreamId} over Comm service channel",
                        containers[0].ContainerId,
                        containers[^1].ContainerId,
                        cameraStreamSession.StreamId);
                    await xdsConnection.Channel.SendContainerAsync(cameraStreamSession.StreamId, containers);
                }
                else
                {
                    _logger.LogWarning("Comm connection has disconnected");
                }
            }
        }
        catch (OperationCanceledException)
        {
            // Cancellation raised by WaitToReadAsync after StopStreamSessionAsync lands here.
            // Other exceptions are not caught, but they still pass through the finally block.
            _logger.LogInformation("Stream XVA#{StreamId} was cancelled", cameraStreamSession.StreamId);
        }
        finally
        {
            _logger.LogDebug("Stopping container listener for stream XVA#{StreamId}", cameraStreamSession.StreamId);

            // Stops the RTSP session whenever the loop ends, including when the channel completes
            // by itself. StopStreamSessionAsync also calls StopAsync on the same session.
            await rtspStreamSession.StopAsync();
        }
    }

    /// <summary>
    /// Adds FX1 and throws when the connection info is missing or has neither ONVIF nor RTSP
    /// details. Otherwise it picks ONVIF when it is present and enabled, and plain RTSP in all
    /// other cases. It then registers the result so later calls can find it by StreamId.
    /// </summary>
    private async Task<CameraStreamSessionContext> SetUpCameraStreamAsync(StreamSetupResult streamSetupResult, CameraInfo cameraInfo, StreamParameters streamParameters)
    {
        if (cameraInfo.ConnectionInfo == null)
        {
            _logger.LogWarning("Camera {CameraId} does not contain any connection info", cameraInfo.Id);
            streamSetupResult.AddEvent(StreamSetupEventCode.FX1);
            throw new ArgumentException($"Camera {cameraInfo.Id} does not contain any connection info");
        }

        if (cameraInfo.ConnectionInfo.OnvifConnectionInfo == null && cameraInfo.ConnectionInfo.RtspConnectionInfo == null)
        {
            _logger.LogWarning("Camera {CameraId} does not contain ONVIF or RTSP connection info", cameraInfo.Id);
            streamSetupResult.AddEvent(StreamSetupEventCode.FX1);
            throw new ArgumentException($"Camera {cameraInfo.Id} does not contain ONVIF or RTSP connection info");
        }

        // The property pattern matches only non-null ONVIF info whose Enabled is true. Disabled
        // ONVIF info falls through to the RTSP branch.
        if (cameraInfo.ConnectionInfo.OnvifConnectionInfo is { Enabled: true })
        {
            _logger.LogDebug("ONVIF is enabled in connection info, utilizing ONVIF for streaming");

            var cameraStreamSession = await SetUpOnvifStreamSession(streamSetupResult, cameraInfo.ConnectionInfo.OnvifConnectionInfo, streamParameters);
            _logger.LogDebug("Successfully set up stream session XVA#{StreamId} for camera {CameraId} utilizing ONVIF",
                cameraStreamSession.StreamId,
                cameraInfo.Id);

            _cameraStreamSessions.Add(cameraStreamSession.StreamId, cameraStreamSession);

            return cameraStreamSession;
        }
        else
        {
            _logger.LogDebug("Setting up basic RTSP stream without ONVIF");
            var cameraStreamSession = SetUpBasicRtspStreamSession(streamSetupResult, cameraInfo.ConnectionInfo.RtspConnectionInfo, streamParameters);

            _logger.LogDebug("Successfully set up basic RTSP stream session XVA#{StreamId} for camera {CameraId} without ONVIF",
                cameraStreamSession.StreamId,
                cameraInfo.Id);

            _cameraStreamSessions.Add(cameraStreamSession.StreamId, cameraStreamSession);

            return cameraStreamSession;
        }
    }

    /// <summary>
    /// Connects to the ONVIF device and wraps an adaptive RTSP session whose URIs come from that
    /// client. The returned context keeps the client and the provider's media profile so PTZ calls
    /// can use them later. Every failure adds an event code and rethrows, so SetUpCameraStreamAsync
    /// registers nothing in that case.
    /// </summary>
    private async Task<CameraStreamSessionContext> SetUpOnvifStreamSession(StreamSetupResult streamSetupResult, OnvifConnectionInfo onvifConnectionInfo, StreamParameters streamParameters)
    {
        if (onvifConnectionInfo.Url == null)
        {
            _logger.LogWarning("ONVIF device service URL is null");
            streamSetupResult.AddEvent(StreamSetupEventCode.FX1);
            throw new ArgumentException("ONVIF device service URL is null");
        }

        // This only checks that the string parses as an absolute URI; whether the device can be
        // reached is left to ConnectAsync.
        if (!Uri.TryCreate(onvifConnectionInfo.Url, UriKind.Absolute, out _))
        {
            _logger.LogWarning("ONVIF device service URL is invalid");
            streamSetupResult.AddEvent(StreamSetupEventCode.FX1);
            throw new ArgumentException("ONVIF device service URL is invalid");
        }

        try
        {
            _logger.LogDebug("Attempting to connect to ONVIF server at {OnvifDeviceServiceUrl}", onvifConnectionInfo.Url);

            // The same credentials serve both the ONVIF connection and the RTSP session built
            // below.
            var onvifCredentials = new NetworkCredential(onvifConnectionInfo.Username, onvifConnectionInfo.Password);

            var onvifClient = _onvifClientFactory.CreateOnvifClient();
            await onvifClient.ConnectAsync(onvifConnectionInfo.Url, onvifCredentials);
            streamSetupResult.AddEvent(StreamSetupEventCode.OnvifConnected);

            _logger.LogDebug("Connection with ONVIF server at {OnvifDeviceServiceUrl} successful", onvifConnectionInfo.Url);

            var onvifRtspUriProvider = new OnvifRtspUriProvider(_loggerFactory.CreateLogger<OnvifRtspUriProvider>(), onvifClient);
            var adaptiveSession = new AdaptiveRtspStreamSession(_loggerFactory.CreateLogger<AdaptiveRtspStreamSession>(),
                _loggerFactory,
                onvifRtspUriProvider,
                onvifCredentials,
                streamParameters);

            return new CameraStreamSessionContext(adaptiveSession, onvifClient, onvifRtspUriProvider.MediaProfileContext);
        }
        catch (ProtocolException exception)
        {
            // A ProtocolException whose message contains "400" is reported as a credentials
            // problem (FX3). Any other protocol failure is reported as a connection failure.
            if (exception.Message.Contains("400"))
            {
                _logger.LogWarning("Invalid ONVIF credentials");
                streamSetupResult.AddEvent(StreamSetupEventCode.FX3);
            }
            else
            {
                _logger.LogError(exception, "Failed to connect to ONVIF server");
                streamSetupResult.AddEvent(StreamSetupEventCode.OnvifConnectionFailed);
            }
            throw;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to connect to ONVIF server");
            streamSetupResult.AddEvent(StreamSetupEventCode.OnvifConnectionFailed);
            throw;
        }
    }

    /// <summary>
    /// Chooses a session type by which URIs are non-blank. Main only, or preview only, gives a
    /// single-URI session from the factory. Both give an adaptive session built over the two URIs.
    /// None adds FX5 and throws. For example, a main URI with a blank preview yields a session on
    /// the main URI.
    /// </summary>
    private CameraStreamSessionContext SetUpBasicRtspStreamSession(StreamSetupResult streamSetupResult, RtspConnectionInfo rtspConnectionInfo, StreamParameters streamParameters)
    {
        if (string.IsNullOrWhiteSpace(rtspConnectionInfo.MainStreamUri) && string.IsNullOrWhiteSpace(rtspConnectionInfo.PreviewStreamUri))
        {
            streamSetupResult.AddEvent(StreamSetupEventCode.FX5);
            throw new ArgumentException("No stream URI available for streaming in connection info");
        }

        var rtspCredentials = new NetworkCredential(rtspConnectionInfo.Username, rtspConnectionInfo.Password);

        if (string.IsNullOrWhiteSpace(rtspConnectionInfo.PreviewStreamUri))
        {
            if (Uri.TryCreate(rtspConnectionInfo.MainStreamUri, UriKind.Absolute, out _) == false)
            {
                _logger.LogWarning("RTSP main stream URL is invalid");
                streamSetupResult.AddEvent(StreamSetupEventCode.FX5);
                throw new ArgumentException("RTSP main stream URL is invalid");
            }

            _logger.LogDebug("Setting up basic RTSP stream using main stream URI");
            var stream = _streamSessionFactory.CreateStreamSession(rtspConnectionInfo.MainStreamUri, rtspCredentials);

            return new CameraStreamSessionContext(stream);
        }

        if (string.IsNullOrWhiteSpace(rtspConnectionInfo.MainStreamUri))
        {
            if (Uri.TryCreate(rtspConnectionInfo.PreviewStreamUri, UriKind.Absolute, out _) == false)
            {
                _logger.LogWarning("RTSP preview stream URL is invalid");
                streamSetupResult.AddEvent(StreamSetupEventCode.FX5);
                throw new ArgumentException("RTSP preview stream URL is invalid");
            }

            _logger.LogDebug("Setting up basic RTSP stream using preview stream URI");
            var stream = _streamSessionFactory.CreateStreamSession(rtspConnectionInfo.PreviewStreamUri, rtspCredentials);

            return new CameraStreamSessionContext(stream);
        }

        // Reaching this point means both the main and the preview URI are non-blank.
        _logger.LogDebug("Setting up adaptive stream since main and preview stream URIs are both populated");
        var mainAndPreviewStreamUri = new MainAndPreviewUriProvider(_loggerFactory.CreateLogger<MainAndPreviewUriProvider>(),
            rtspConnectionInfo.MainStreamUri,
            rtspConnectionInfo.PreviewStreamUri);

        var adaptiveStream = _streamSessionFactory.CreateAdaptiveStreamSession(mainAndPreviewStreamUri, rtspCredentials, streamParameters);

        return new CameraStreamSessionContext(adaptiveStream);
    }

    /// <summary>
    /// Removes the entry first, so a second call for the same id only logs a warning. Cancelling
    /// the token ends ForwardContainers. The token source is then disposed and cleared, which also
    /// satisfies the loop's null check.
    /// </summary>
    public async Task StopStreamSessionAsync(int streamId)
    {
        if (!_cameraStreamSessions.Remove(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not stop stream session XVA#{StreamId}, not found in active sessions", streamId);
            return;
        }

        _logger.LogInformation("Stopping stream session XVA#{StreamId}", streamId);

        var rtspStreamSession = cameraStreamSession.StreamSession;

        if (rtspStreamSession == null)
        {
            _logger.LogWarning("Could not stop stream session XVA#{StreamId}, underlying RTSP stream not initialized",
                cameraStreamSession.StreamId);
            return;
        }

        if (cameraStreamSession.CancellationTokenSource != null)
        {
            await cameraStreamSession.CancellationTokenSource.CancelAsync();
            cameraStreamSession.CancellationTokenSource.Dispose();
            cameraStreamSession.CancellationTokenSource = null;
        }

        await rtspStreamSession.StopAsync();

        _logger.LogInformation("Successfully stopped stream session XVA#{StreamId}", streamId);
    }

    /// <summary>
    /// Only adaptive sessions accept new parameters. For a single-URI session the call does nothing
    /// and logs nothing.
    /// </summary>
    public async Task ChangeStreamParametersAsync(int streamId, StreamParameters streamParameters)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not change stream parameters, stream session XVA#{StreamId} not found in active sessions", streamId);
            return;
        }

        if (cameraStreamSession.StreamSession is IAdaptiveStreamSession adaptiveStreamSession)
        {
            _logger.LogInformation("Changing stream parameters for stream session XVA#{StreamId}", streamId);
            await adaptiveStreamSession.ChangeStreamParametersAsync(streamParameters);
        }
    }

    /// <summary>
    /// Returns an empty CameraAllowedMoves, not null, when the id is unknown or the session lacks
    /// ONVIF PTZ support. Support requires device PTZ capability, a PTZ service client, and a PTZ
    /// configuration on the media profile.
    /// </summary>
    public async Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not get camera movement status for stream session XVA#{StreamId}, not found in active sessions",
                streamId);
            return new CameraAllowedMoves();
        }

        if (cameraStreamSession.OnvifClient?.Capabilities?.PTZ == null ||
            cameraStreamSession.OnvifClient?.PtzService?.Client == null ||
            cameraStreamSession.OnvifMediaProfile?.Profile?.PTZConfiguration == null)
        {
            _logger.LogError("Could not get camera movement status for stream session XVA#{StreamId}, not ONVIF",
                streamId);

            return new CameraAllowedMoves();
        }

        var cameraMovementStatus = await _cameraMovementService.GetMovementStatusAsync(cameraStreamSession);

        return cameraMovementStatus;
    }

    /// <summary>
    /// Unlike GetMovementStatusAsync, this returns null in the not-found and no-PTZ cases, and it
    /// does not check the device PTZ capability.
    /// </summary>
    public async Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not stop camera movement for stream session XVA#{StreamId}, not found in active sessions",
                streamId);

            return null;
        }

        if (cameraStreamSession.OnvifClient?.PtzService?.Client == null ||
            cameraStreamSession.OnvifMediaProfile?.Profile?.PTZConfiguration == null)
        {
            _logger.LogError("Could not stop camera movement for stream session XVA#{StreamId}, not ONVIF",
                streamId);

            return null;
        }

        var cameraMovementStatus = await _cameraMovementService.StopCameraMovementAsync(cameraStreamSession);

        return cameraMovementStatus;
    }

    /// <summary>
    /// Uses the same lookup and PTZ checks as StopCameraMovementAsync. Failures are logged and the
    /// method returns without moving the camera.
    /// </summary>
    public async Task MoveCameraAsync(int streamId, CameraMoveType moveType)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not move camera for stream session XVA#{StreamId}, not found in active sessions",
                streamId);

            return;
        }

        if (cameraStreamSession.OnvifClient?.PtzService?.Client == null ||
            cameraStreamSession.OnvifMediaProfile?.Profile?.PTZConfiguration == null)
        {
            _logger.LogError("Could not move camera for stream session XVA#{StreamId}, not ONVIF",
                streamId);

            return;
        }

        await _cameraMovementService.MoveCameraAsync(cameraStreamSession, moveType);
    }
}
