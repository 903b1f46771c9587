/*
 * Serves the stream, camera discovery and camera movement calls that arrive from an XDS server,
 * mostly logging each request and handing it to the camera stream manager or discoverer. Only
 * PrepareStreamAsync needs the calling connection: it looks up that connection's
 * XdsConnectionContext in the shared connection manager, so the stream is tied to the server that
 * asked. Later stream calls are addressed by the XVA stream ID that preparing returns in the
 * result.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.Discovery;

namespace Dratavo.DorriRo.VideoAgent.Comm.Server;

public class XvaServerChannel : IXvaServerChannel
{
    private readonly ILogger<XvaServerChannel> _logger;
    private readonly IXdsConnectionManager _xdsConnectionManager;
    private readonly ICameraStreamManager _cameraStreamManager;
    private readonly ICameraDiscoverer _cameraDiscoverer;

    public XvaServerChannel(
        ILogger<XvaServerChannel> logger,
        IXdsConnectionManager xdsConnectionManager,
        ICameraStreamManager cameraStreamManager, 
        ICameraDiscoverer cameraDiscoverer)
    {
        _logger = logger;
        _xdsConnectionManager = xdsConnectionManager;
        _cameraStreamManager = cameraStreamManager;
        _cameraDiscoverer = cameraDiscoverer;
    }

    public async Task<StreamSetupResult> PrepareStreamAsync(CameraInfo cameraInfo, StreamParameters streamParameters)
    {
        _logger.LogInformation("Received request to prepare stream");

        StreamSetupResult result = new();
        // CurrentConnection is the connection carrying the current remote call; it is found only
        // if XdsConnectionManager stored it on connect and no disconnect has removed it.
        XdsConnectionContext? client = _xdsConnectionManager.GetConnection(ServiceChannelFactory.CurrentConnection);
        if (client == null)
        {
            _logger.LogWarning("Could not find client channel for current connection");
            // An unknown connection ends the call here with the XvaClientChannelNotFound event and
            // never reaches the stream manager.
            result.AddEvent(StreamSetupEventCode.XvaClientChannelNotFound);
            return result;
        }

        // Events accumulate on the same result object, which the stream manager fills in further
        // before it is returned.
        result.AddEvent(StreamSetupEventCode.XvaReceivedMessage);
        await _cameraStreamManager.PrepareStreamAsync(result, client, cameraInfo, streamParameters);
        _logger.LogInformation("Successfully prepared stream XVA#{StreamId}", result.XvaStreamId);
        return result;
    }

    public async Task<StreamSetupResult> StartStreamAsync(int streamId)
    {
        _logger.LogInformation("Received request to start stream XVA#{StreamId}", streamId);

        StreamSetupResult result = new();
        await _cameraStreamManager.StartStreamAsync(result, streamId);

        // A failed start is reported only through the returned result; nothing extra is logged
        // here.
        if (result.Result)
        {
            _logger.LogInformation("Successfully started stream XVA#{StreamId}", streamId);
        }

        return result;
    }

    public async Task StopStreamAsync(int streamId)
    {
        _logger.LogInformation("Received request to stop stream XVA#{StreamId}", streamId);
        await _cameraStreamManager.StopStreamSessionAsync(streamId);
    }

    public async Task ChangeStreamAsync(int streamId, StreamParameters streamParameters)
    {
        _logger.LogInformation("Changing stream parameters for stream XVA#{StreamId}", streamId);
        await _cameraStreamManager.ChangeStreamParametersAsync(streamId, streamParameters);
    }

    public async Task<List<CameraInfo>> DiscoverCamerasAsync()
    {
        _logger.LogInformation("Discovering cameras");
        // Passes CancellationToken.None, so discovery runs to completion and the caller has no way
        // to cancel it.
        List<CameraInfo> discoveredCameras = await _cameraDiscoverer.DiscoverCamerasAsync(CancellationToken.None);
        return discoveredCameras;
    }

    public async Task MoveCameraAsync(int streamId, CameraMoveType moveType)
    {
        _logger.LogDebug("Moving camera of stream XVA#{StreamId} in direction {MoveType}", streamId, moveType);
        await _cameraStreamManager.MoveCameraAsync(streamId, moveType);
    }

    public async Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId)
    {
        _logger.LogDebug("Stopping camera movement for camera stream XVA#{StreamId}", streamId);
        CameraAllowedMoves cameraAllowedMoves = await _cameraStreamManager.StopCameraMovementAsync(streamId);
        return cameraAllowedMoves;
    }

    public async Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId)
    {
        _logger.LogDebug("Get camera movement status for camera stream XVA#{StreamId}", streamId);
        CameraAllowedMoves cameraAllowedMoves = await _cameraStreamManager.GetMovementStatusAsync(streamId);
        return cameraAllowedMoves;
    }
}
