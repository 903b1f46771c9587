using System;
using System.Collections.Generic;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Security;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.ONVIF;
using Dratavo.DorriRo.VideoAgent.RTSP;
using SharpOnvifClient.Media;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// Manages camera stream sessions within DorriRo VideoAgent.
/// </summary>
public class CameraStreamManager: ICameraStreamManager
{
    private readonly ILogger<CameraStreamManager> _logger;
    private readonly ILoggerFactory _loggerFactory;
    private readonly IStreamSessionFactory _streamSessionFactory;
    private readonly IOnvifClientFactory _onvifClientFactory;
    private readonly ICameraMovementService _cameraMovementService;
    /// <summary>
    /// Keyed by the byte StreamId of each context; an entry exists from setup until
    /// StopStreamSessionAsync removes it. Access is not locked here.
    /// </summary>
    private readonly Dictionary<int, CameraStreamSessionContext> _cameraStreamSessions = new Dictionary<int, CameraStreamSessionContext>();
    
    /// <summary>
    /// Initializes a new instance of the <see cref="CameraStreamManager" /> class.
    /// </summary>
    /// <param name="logger">Logger instance.</param>
    /// <param name="loggerFactory">Logger factory instance.</param>
    /// <param name="streamSessionFactory">Factory instance for constructing streaming objects.</param>
    /// <param name="onvifClientFactory">Factory instance for constructing ONVIF clients.</param>
    /// <param name="cameraMovementService">Service instance for adjusting camera positioning.</param>
    public CameraStreamManager(
        ILogger<CameraStreamManager> logger,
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
    /// Prepares a new stream.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream preparation.</param>
    /// <param name="xdsConnection">XDS connection context instance.</param>
    /// <param name="cameraInfo">Camera info instance.</param>
    /// <param name="streamParameters">Stream parameters instance.</param>
    public async Task PrepareStreamAsync(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection, CameraInfo cameraInfo, StreamParameters streamParameters)
    {
        ArgumentNullException.ThrowIfNull(streamSetupResult);
        ArgumentNullException.ThrowIfNull(xdsConnection);
        ArgumentNullException.ThrowIfNull(cameraInfo);
        ArgumentNullException.ThrowIfNull(streamParameters);

        // Kept outside the try so the NotSupportedException handler can stop a session that was
        // already registered before SetUpAsync failed.
        CameraStreamSessionContext? cameraStreamSession = null;

        _logger.LogInformation("Creating new stream");
        
        try
        {
            // Create stream session for camera.
            cameraStreamSession = await SetUpCameraStreamAsync(streamSetupResult, xdsConnection, cameraInfo, streamParameters);

            // Set up stream in session.
            var rtspStreamSession = cameraStreamSession.StreamSession;
            // The session is already in _cameraStreamSessions at this point, so a failure from
            // here on leaves it registered unless a handler removes it.
            await rtspStreamSession.SetUpAsync(streamSetupResult);

            // Store specific ONVIF info in camera stream session.
            if (rtspStreamSession.RtspUriProvider is OnvifRtspUriProvider onvifRtspUriProvider)
            {
                // Replaces the profile captured at construction with the one the provider holds
                // after SetUpAsync; the PTZ methods read this field.
                cameraStreamSession.MediaProfile = onvifRtspUriProvider.MediaProfile;
            }

            // Finalize preparation by setting necessary info in the stream setup result.
            cameraStreamSession.CancellationTokenSource ??= new CancellationTokenSource();
            // Only reached when setup fully succeeds; on any failure XvaStreamId stays unset and
            // only an event code reports the outcome.
            streamSetupResult.XvaStreamId = cameraStreamSession.StreamId;
        }
        catch (NotSupportedException exception)
        {
            // Unsupported media protocol, typically as a result of MediaStreaming.Live streams.
            _logger.LogWarning(exception, "Stream contains media that we don't support");
            // This handler stops and removes the session, as does the general handler below.
            streamSetupResult.AddEvent(StreamSetupEventCode.VideoFormatUnsupported);

            // Stop and remove currently active camera stream session that cannot proceed with media setup.
            if (cameraStreamSession != null)
            {
                // Also cancels and disposes the CancellationTokenSource and stops the media
                // session, not just removes the entry.
                await StopStreamSessionAsync(cameraStreamSession.StreamId);
            }
        }
        catch (Exception exception)
        {
            // Includes the ArgumentException thrown by setup validation, whose more specific event
            // code was already added before the throw.
            _logger.LogWarning(exception, "Error creating new stream");
            streamSetupResult.AddEvent(StreamSetupEventCode.FailedToCreateStream);

            // Stop and remove the camera stream session registered before the failure.
            if (cameraStreamSession != null)
            {
                await StopStreamSessionAsync(cameraStreamSession.StreamId);
            }
        }
    }
    
    /// <summary>
    /// Starts a new stream.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream start.</param>
    /// <param name="streamId">Unique stream ID.</param>
    public async Task StartStreamAsync(StreamSetupResult streamSetupResult, int streamId)
    {
        ArgumentNullException.ThrowIfNull(streamSetupResult);

        // A stream must have been prepared by PrepareStreamAsync first; an unknown ID is reported
        // as a failed creation rather than thrown.
        if (!_cameraStreamSessions.TryGetValue(streamId, out var session))
        {
            _logger.LogWarning("Could not start stream session XVA#{StreamId}, not found in active sessions", streamId);
            streamSetupResult.AddEvent(StreamSetupEventCode.FailedToCreateStream);
            return;
        }
        
        try
        {
            _logger.LogInformation("Playing stream session XVA#{StreamId}", streamId);
            // Play is synchronous; the Success event is added only if it returns without throwing.
            session.StreamSession.Play();
            _logger.LogInformation("Stream session XVA#{StreamId} started", streamId);
            
            streamSetupResult.AddEvent(StreamSetupEventCode.Success);
        }
        catch (NotSupportedException exception)
        {
            // Unsupported media protocol, typically as a result of MediaStreaming.Live streams.
            _logger.LogWarning(exception, "Stream contains media that we don't support");
            streamSetupResult.AddEvent(StreamSetupEventCode.VideoFormatUnsupported);

            // Stop and remove currently active camera stream session that cannot proceed with media setup.
            await StopStreamSessionAsync(streamId);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Error starting stream session");
            // Unlike PrepareStreamAsync, any failure here removes the session, so a failed start
            // cannot be retried with the same ID.
            streamSetupResult.AddEvent(StreamSetupEventCode.FailedToCreateStream);
            
            // Stop and remove the failed camera stream session.
            await StopStreamSessionAsync(streamId);
        }
    }
    
    /// <summary>
    /// Sets up a camera stream session.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream start.</param>
    /// <param name="xdsConnection">XDS connection context instance.</param>
    /// <param name="cameraInfo">Camera info instance.</param>
    /// <param name="streamParameters">Stream parameters instance.</param>
    /// <exception cref="ArgumentException">In case XDS request is not valid.</exception>
    private async Task<CameraStreamSessionContext> SetUpCameraStreamAsync(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection, CameraInfo cameraInfo, StreamParameters streamParameters)
    {
        // Each validation failure adds its own event code before throwing, so the caller's generic
        // FailedToCreateStream is added after a more specific code.
        if (cameraInfo.ConnectionInfo == null)
        {
            _logger.LogWarning("Camera {CameraId} does not contain any connection info", cameraInfo.Id);
            streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionInfoMissing);
            throw new ArgumentException($"Camera {cameraInfo.Id} does not contain any connection info");
        }
        
        // Utilize ONVIF streaming if available.
        if (cameraInfo.ConnectionInfo.OnvifConnectionInfo is { Enabled: true })
        {
            _logger.LogDebug("ONVIF is enabled in connection info, utilizing ONVIF for streaming");
            // ONVIF wins whenever enabled; RTSP info is then ignored even if present, and ONVIF
            // failures do not fall back to RTSP.
            var cameraStreamSession = await SetUpOnvifStreamSession(streamSetupResult, xdsConnection, cameraInfo.ConnectionInfo.OnvifConnectionInfo, streamParameters);
            _logger.LogDebug("Successfully set up stream session XVA#{StreamId} for camera {CameraId} utilizing ONVIF", cameraStreamSession.StreamId, cameraInfo.Id);
            
            // Store prepared stream, can be utilized in stream command.
            _cameraStreamSessions.Add(cameraStreamSession.StreamId, cameraStreamSession);
            return cameraStreamSession;
        }

        // If ONVIF is unavailable, fallback to basic RTSP usage.
        if (cameraInfo.ConnectionInfo.RtspConnectionInfo != null)
        {
            _logger.LogDebug("Setting up basic RTSP stream without ONVIF");
            var basicCameraStreamSession = SetUpBasicRtspStreamSession(streamSetupResult, xdsConnection, cameraInfo.ConnectionInfo.RtspConnectionInfo, streamParameters);
            _logger.LogDebug("Successfully set up basic RTSP stream session XVA#{StreamId} for camera {CameraId} without ONVIF", basicCameraStreamSession.StreamId, cameraInfo.Id);
            
            // Store prepared stream, can be utilized in stream command.
            _cameraStreamSessions.Add(basicCameraStreamSession.StreamId, basicCameraStreamSession);
            return basicCameraStreamSession;
        }

        _logger.LogWarning("Camera {CameraId} does not contain ONVIF or RTSP connection info", cameraInfo.Id);
        streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionInfoMissing);
        throw new ArgumentException($"Camera {cameraInfo.Id} does not contain ONVIF or RTSP connection info");
    }

    /// <summary>
    /// Sets up the ONVIF server stream session.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream start.</param>
    /// <param name="xdsConnection">XDS connection context instance.</param>
    /// <param name="onvifConnectionInfo">Connection info for camera via ONVIF.</param>
    /// <param name="streamParameters">Stream parameters instance.</param>
    /// <exception cref="ArgumentException">In case connection info is insufficient, or unable to verify ONVIF.</exception>
    private async Task<CameraStreamSessionContext> SetUpOnvifStreamSession(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection, OnvifConnectionInfo onvifConnectionInfo, StreamParameters streamParameters)
    {
        // Ensure device service connection is available.
        if (!Uri.TryCreate(onvifConnectionInfo.Url, UriKind.Absolute, out var deviceServiceUri))
        {
            _logger.LogWarning("ONVIF device service URL is invalid: {DeviceServiceUrl}", onvifConnectionInfo.Url);
            streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionInfoMissing);
            throw new ArgumentException("ONVIF device service URL is invalid");
        }

        // Ensure ONVIF username exists.
        if (onvifConnectionInfo.Username == null)
        {
            _logger.LogWarning("ONVIF username is not available in connection info");
            streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionCredentialsMissing);
            throw new ArgumentException("ONVIF username is not available in connection info");
        }
        
        // Ensure ONVIF password exists.
        if (onvifConnectionInfo.Password == null)
        {
            _logger.LogWarning("ONVIF password is not available in connection info");
            streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionCredentialsMissing);
            throw new ArgumentException("ONVIF password is not available in connection info");
        }

        try
        {
            // Create ONVIF client for communication with camera.
            _logger.LogDebug("Attempting to connect to ONVIF server at {OnvifDeviceServiceUrl}", onvifConnectionInfo.Url);
            // Also passed to the stream session for RTSP authentication, separate from the client
            // built from the same username and password.
            var onvifCredentials = new NetworkCredential(onvifConnectionInfo.Username, onvifConnectionInfo.Password);
            var onvifClient = await _onvifClientFactory.CreateOnvifClientAsync(onvifConnectionInfo.Url, onvifConnectionInfo.Username,
                onvifConnectionInfo.Password, onvifConnectionInfo.IgnoreCertificateErrors);
            streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionSuccess);
            _logger.LogDebug("Connection with ONVIF server at {OnvifDeviceServiceUrl} successful", onvifConnectionInfo.Url);
                
            // Create stream session using ONVIF URI service.
            var onvifRtspUriProvider = new OnvifRtspUriProvider(_loggerFactory.CreateLogger<OnvifRtspUriProvider>(), onvifClient);

            // MediaProfile is read before the session has run SetUpAsync, so it may not be final
            // yet; PrepareStreamAsync overwrites it afterwards.
            return new CameraStreamSessionContext(
                _streamSessionFactory.CreateAdaptiveStreamSession(xdsConnection, onvifRtspUriProvider, onvifCredentials, streamParameters),
                onvifClient, onvifRtspUriProvider.MediaProfile);
        }
        catch (ProtocolException exception)
        {
            // The fault is only identified by searching the message text for "400"; any message
            // with that substring is reported as missing credentials.
            if (exception.Message.Contains("400"))
            {
                _logger.LogWarning("Invalid ONVIF credentials");
                streamSetupResult.AddEvent(StreamSetupEventCode.ConnectionCredentialsMissing);
            }
            else
            {
                _logger.LogError(exception, "Failed to connect to ONVIF server");
                streamSetupResult.AddEvent(StreamSetupEventCode.OnvifServerUnavailable);
            }

            // Every handler rethrows after recording an event, so the caller still sees the
            // failure and records FailedToCreateStream too.
            throw;
        }
        catch (SecurityNegotiationException exception)
        {
            // Indicates an invalid ONVIF server certificate in case of HTTPS usage.
            _logger.LogError(exception, "Could not verify ONVIF server certificate\n");
            streamSetupResult.AddEvent(StreamSetupEventCode.OnvifCertificateUnverifiable);
            throw;
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, "Failed to connect to ONVIF server");
            streamSetupResult.AddEvent(StreamSetupEventCode.OnvifServerUnavailable);
            throw;
        }
    }

    /// <summary>
    /// Sets up the basic RTSP stream session.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream start.</param>
    /// <param name="xdsConnection">XDS connection context instance.</param>
    /// <param name="rtspConnectionInfo">Connection info for camera via RTSP.</param>
    /// <param name="streamParameters">Stream parameters instance.</param>
    /// <exception cref="ArgumentException">In case connection info is insufficient.</exception>
    private CameraStreamSessionContext SetUpBasicRtspStreamSession(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection, RtspConnectionInfo rtspConnectionInfo, StreamParameters streamParameters)
    {
        // Ensure existence of any stream URI in the connection info.
        if (string.IsNullOrWhiteSpace(rtspConnectionInfo.MainStreamUri) && string.IsNullOrWhiteSpace(rtspConnectionInfo.PreviewStreamUri))
        {
            // At least one of the two URIs must be non-blank; the other may be missing, and the
            // URI provider receives it as given.
            streamSetupResult.AddEvent(StreamSetupEventCode.MediaStreamingUriInvalid);
            throw new ArgumentException("No stream URI available for streaming in connection info");
        }

        // Validate RTSP URI.
        ValidateStreamUri(streamSetupResult, rtspConnectionInfo.MainStreamUri);
        // Both are checked even though one may be blank; blank values are skipped inside
        // ValidateStreamUri.
        ValidateStreamUri(streamSetupResult, rtspConnectionInfo.PreviewStreamUri);

        // Create stream session using fallback URI strategy.
        _logger.LogDebug("Setting up adaptive stream for basic RTSP stream session");
        var uriProvider = new MainAndPreviewUriProvider(_loggerFactory.CreateLogger<MainAndPreviewUriProvider>(), rtspConnectionInfo.MainStreamUri,
            rtspConnectionInfo.PreviewStreamUri);
        // Null username or password is not rejected here, unlike the ONVIF path.
        var networkCredential = new NetworkCredential(rtspConnectionInfo.Username, rtspConnectionInfo.Password);
        return new CameraStreamSessionContext(_streamSessionFactory.CreateAdaptiveStreamSession(xdsConnection, uriProvider, networkCredential, streamParameters));
    }

    /// <summary>
    /// Validates whether a given stream URI is valid and RTSP-compliant.
    /// </summary>
    /// <param name="streamSetupResult">Stream setup result containing relevant info for the new stream start.</param>
    /// <param name="streamUri">Given URI.</param>
    /// <exception cref="ArgumentException">In case URI is invalid.</exception>
    private static void ValidateStreamUri(StreamSetupResult streamSetupResult, string? streamUri)
    {
        // Skip null and empty URIs.
        if (string.IsNullOrWhiteSpace(streamUri)) return;
            
        // URI must be absolute.
        if (!Uri.TryCreate(streamUri, UriKind.Absolute, out var parsedStreamUri))
        {
            streamSetupResult.AddEvent(StreamSetupEventCode.MediaStreamingUriInvalid);
            throw new ArgumentException($"Stream URI {streamUri} is invalid");
        }
            
        // Only RTSP-based URIs are supported.
        if (parsedStreamUri.Scheme == "rtsp" || parsedStreamUri.Scheme == "rtsps")
            return;
            
        streamSetupResult.AddEvent(StreamSetupEventCode.MediaStreamingUriInvalid);
        throw new ArgumentException($"Stream URI {streamUri} is invalid, not RTSP");
    }

    /// <summary>
    /// Closes a given stream session.
    /// </summary>
    /// <param name="streamId">Unique stream ID.</param>
    public async Task StopStreamSessionAsync(int streamId)
    {
        _logger.LogInformation("Stopping stream session XVA#{StreamId}", streamId);
        
        // Stop RTSP session.
        if (!_cameraStreamSessions.Remove(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not stop stream session XVA#{StreamId}, not found in active sessions", streamId);
            return;
        }
        
        // Stop ongoing background tasks related to the session as necessary.
        if (cameraStreamSession.CancellationTokenSource != null)
        {
            // Background work is cancelled before the media session stops, and the field is
            // cleared so the source is not disposed twice.
            await cameraStreamSession.CancellationTokenSource.CancelAsync();
            cameraStreamSession.CancellationTokenSource.Dispose();
            cameraStreamSession.CancellationTokenSource = null;
        }
        
        // Stop media session.
        await cameraStreamSession.StreamSession.StopAsync();
        _logger.LogInformation("Successfully stopped stream session XVA#{StreamId}", streamId);
    }

    /// <summary>
    /// Changes the stream parameters for a given stream session.
    /// </summary>
    /// <param name="streamId">Unique stream ID.</param>
    /// <param name="streamParameters">Parameters for quality/bandwidth.</param>
    public async Task ChangeStreamParametersAsync(int streamId, StreamParameters streamParameters)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not change stream parameters, stream session XVA#{StreamId} not found in active sessions", streamId);
            return;
        }
        
        // Stream parameters can only be sent for the adaptive stream session.
        if (cameraStreamSession.StreamSession is not IAdaptiveStreamSession adaptiveStreamSession)
        {
            // Sessions that are not adaptive ignore parameter changes without logging anything.
            return;
        }
        
        // Send new stream parameters to the adaptive stream session, causing the session to switch to the new preferred media.
        _logger.LogInformation("Changing stream parameters for stream session XVA#{StreamId}", streamId);
        await adaptiveStreamSession.ChangeStreamParametersAsync(streamParameters);
    }

    /// <summary>
    /// Gets the allowed movements for a given camera.
    /// </summary>
    /// <param name="streamId">Unique stream ID.</param>
    public Task<CameraAllowedMoves?> GetMovementStatusAsync(int streamId)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not get camera movement status for stream session XVA#{StreamId}, not found in active sessions", streamId);
            // Returns an empty CameraAllowedMoves rather than null, unlike
            // StopCameraMovementAsync, which returns null on the same failures.
            return Task.FromResult<CameraAllowedMoves?>(new CameraAllowedMoves());
        }
        
        // PTZ needs an ONVIF client and a media profile with PTZ configuration, so basic RTSP
        // sessions always end up here.
        if (cameraStreamSession.OnvifClient?.PtzService?.PtzClient == null)
        {
            _logger.LogError("Could not get camera movement status for stream session XVA#{StreamId}, PTZ not available", streamId);
            return Task.FromResult<CameraAllowedMoves?>(new CameraAllowedMoves());
        }
        
        if (cameraStreamSession.MediaProfile?.PTZConfiguration == null)
        {
            _logger.LogError("Could not get camera movement status for stream session XVA#{StreamId}, media profile's PTZ configuration not available", streamId);
            return Task.FromResult<CameraAllowedMoves?>(new CameraAllowedMoves());
        }

        return _cameraMovementService.GetMovementStatusAsync(cameraStreamSession.OnvifClient.PtzService.PtzClient, cameraStreamSession.MediaProfile);
    }
    
    /// <summary>
    /// Stops all ongoing camera movements.
    /// </summary>
    /// <param name="streamId">Unique stream ID.</param>
    public Task<CameraAllowedMoves?> StopCameraMovementAsync(int streamId)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not stop camera movement for stream session XVA#{StreamId}, not found in active sessions", streamId);
            return Task.FromResult<CameraAllowedMoves?>(null);
        }
        
        if (cameraStreamSession.OnvifClient?.PtzService?.PtzClient == null)
        {
            _logger.LogError("Could not stop camera movement for stream session XVA#{StreamId}, PTZ not available", streamId);
            return Task.FromResult<CameraAllowedMoves?>(null);
        }
        
        if (cameraStreamSession.MediaProfile?.PTZConfiguration == null)
        {
            _logger.LogError("Could not stop camera movement for stream session XVA#{StreamId}, media profile's PTZ configuration not available", streamId);
            return Task.FromResult<CameraAllowedMoves?>(null);
        }

        return _cameraMovementService.StopCameraMovementAsync(cameraStreamSession.OnvifClient.PtzService.PtzClient, cameraStreamSession.MediaProfile);
    }
    
    /// <summary>
    /// Issues move commands to a camera.
    /// </summary>
    /// <param name="streamId">Unique stream ID.</param>
    /// <param name="moveType">Movement type, usually contains the desired zoom/tilt/pan values.</param>
    public Task MoveCameraAsync(int streamId, CameraMoveType moveType)
    {
        if (!_cameraStreamSessions.TryGetValue(streamId, out var cameraStreamSession))
        {
            _logger.LogWarning("Could not move camera for stream session XVA#{StreamId}, not found in active sessions", streamId);
            return Task.CompletedTask;
        }
        
        if (cameraStreamSession.OnvifClient?.PtzService?.PtzClient == null)
        {
            _logger.LogWarning("Can't move camera for stream session XVA#{StreamId}, PTZ is not available", streamId);
            return Task.CompletedTask;
        }
        
        if (cameraStreamSession.MediaProfile?.PTZConfiguration == null)
        {
            _logger.LogWarning("Can't move camera for stream session XVA#{StreamId}, media profile's PTZ configuration not available", streamId);
            return Task.CompletedTask;
        }

        // Unlike the other PTZ calls, the stream ID is also passed to the movement service.
        return _cameraMovementService.MoveCameraAsync(streamId, cameraStreamSession.OnvifClient.PtzService.PtzClient, cameraStreamSession.MediaProfile, moveType);
    }
}
