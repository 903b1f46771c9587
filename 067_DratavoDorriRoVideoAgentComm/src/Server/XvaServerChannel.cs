/*
 * Handles the calls an XDS server makes to this agent, logging each one and forwarding it. Stream
 * and camera-movement calls go to ICameraStreamManager by stream ID, and discovery goes to
 * ICameraDiscoverer. Only stream preparation needs to know which server is calling; it resolves
 * the current connection through IXdsConnectionManager so the stream manager can reach that
 * server's channel. The setup calls build a StreamSetupResult here and let the stream manager fill
 * it before returning it.
 */
using Microsoft.Extensions.Logging;
using Dratavo.MobiControl.DataTypes;
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Comm;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.Discovery;


namespace Dratavo.DorriRo.VideoAgent.Comm.Server
{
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
            ICameraDiscoverer cameraDiscoverer
            )
        {
            _logger = logger;
            _xdsConnectionManager = xdsConnectionManager;
            _cameraStreamManager = cameraStreamManager;
            _cameraDiscoverer = cameraDiscoverer;
        }

        public async Task<StreamSetupResult> PrepareStreamAsync(CameraInfo cameraInfo, StreamParameters streamParameters)
        {
            _logger.LogInformation("Received request to prepare stream");

            // Events are added to this result as setup proceeds, and it is returned even on
            // failure so the caller can see why.
            var ssr = new StreamSetupResult();

            // Maps the connection of the current call to the context created when that connection
            // was processed. Null means GetConnection found no tracked entry, and no setup is
            // attempted.
            var xdsConnection = _xdsConnectionManager.GetConnection(ServiceChannelFactory.CurrentConnection);
            if (xdsConnection == null)
            {
                _logger.LogWarning("Could not find client channel for current connection");
                ssr.AddEvent(StreamSetupEventCode.StreamSetupErrorCouldNotFindClientChannel);
                return ssr;
            }
            // StreamSetupStart is added only once a context exists, so a result holding only the
            // could-not-find event means setup never began.
            ssr.AddEvent(StreamSetupEventCode.StreamSetupStart);

            await _cameraStreamManager.PrepareStreamAsync(ssr, xdsConnection, cameraInfo, streamParameters);

            // This is logged whatever the outcome; XvaStreamId holds whatever the stream manager
            // wrote into ssr.
            _logger.LogInformation("Successfully prepared stream XVA#{StreamId}", ssr.XvaStreamId);
            return ssr;
        }

        public async Task<StreamSetupResult> StartStreamAsync(int streamId)
        {
            _logger.LogInformation("Received request to start stream XVA#{StreamId}", streamId);

            var streamSetupResult = new StreamSetupResult();
            await _cameraStreamManager.StartStreamAsync(streamSetupResult, streamId);

            // Success is logged only when the manager set Result; a failed start is returned
            // without a log here.
            if (streamSetupResult.Result)
            {
                _logger.LogInformation("Successfully started stream XVA#{StreamId}", streamId);
            }

            return streamSetupResult;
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
            // No cancellation token is passed, so discovery runs until the discoverer finishes.
            return await _cameraDiscoverer.DiscoverCamerasAsync(CancellationToken.None);
        }

        public async Task MoveCameraAsync(int streamId, CameraMoveType moveType)
        {
            _logger.LogDebug("Moving camera of stream XVA#{StreamId} in direction {MoveType}", streamId, moveType);
            await _cameraStreamManager.MoveCameraAsync(streamId, moveType);
        }

        public async Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId)
        {
            _logger.LogDebug("Stopping camera movement for camera stream XVA#{StreamId}", streamId);
            return await _cameraStreamManager.StopCameraMovementAsync(streamId);
        }

        public async Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId)
        {
            _logger.LogDebug("Get camera movement status for camera stream XVA#{StreamId}", streamId);
            return await _cameraStreamManager.GetMovementStatusAsync(streamId);
        }
    }
}
