/*
 * Stream lifecycle and camera control, addressed by stream ID once a stream is prepared.
 * PrepareStreamAsync takes the XDS connection context and camera details and writes into the
 * StreamSetupResult it is given. StartStreamAsync fills another result for a stream ID, and the
 * later calls take only that ID.
 */
using Dratavo.DorriRo.VideoAgent.Comm.Client;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;

namespace Dratavo.DorriRo.VideoAgent.Comm
{
    public interface ICameraStreamManager
    {
        Task PrepareStreamAsync(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection,
            CameraInfo cameraInfo, StreamParameters streamParameters);
        Task StartStreamAsync(StreamSetupResult streamSetupResult, int streamId);
        Task StopStreamSessionAsync(int streamId);
        Task ChangeStreamParametersAsync(int streamId, StreamParameters streamParameters);
        Task MoveCameraAsync(int streamId, CameraMoveType moveType);
        Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId);
        Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId);
    }
}
