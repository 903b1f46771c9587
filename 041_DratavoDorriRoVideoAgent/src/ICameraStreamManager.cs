using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.CameraInfo;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.NetworkFlow;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.Streaming;
using Dratavo.DorriRo.VideoAgent.Comm.Client;

namespace Dratavo.DorriRo.VideoAgent
{
    public interface ICameraStreamManager
    {
        /// <summary>
        /// Prepare the stream for a camera during the preliminary stage - define a session for the camera
        /// </summary>
        Task PrepareStreamAsync(StreamSetupResult streamSetupResult, XdsConnectionContext xdsConnection, CameraInfo cameraInfo, StreamParameters streamParameters);

        /// <summary>
        /// Start streaming the video for a specific camera - start streaming using the session defined earlier (PrepareStreamAsync) 
        /// </summary>
        Task StartStreamAsync(StreamSetupResult streamSetupResult, int streamId);

        /// <summary>
        /// Stop streaming video from a specific camera
        /// </summary>
        Task StopStreamSessionAsync(int streamId);

        /// <summary>
        /// Change the parameters (CompressionType, FrameRate, TargetBandwidth, Resolution) of the camera stream
        /// </summary>
        Task ChangeStreamParametersAsync(int streamId, StreamParameters streamParameters);

        /// <summary>
        /// Move camera - Over the network send ONVIF request to move camera to the specific position (absolute, relative or continuous).
        /// </summary>
        Task MoveCameraAsync(int streamId, CameraMoveType moveType);

        /// <summary>
        /// Stop camera PTZ movement - Over the network send ONVIF request to stop all movements.
        /// </summary>
        Task<CameraAllowedMoves> StopCameraMovementAsync(int streamId);

        /// <summary>
        /// Gets the PTZ movement status
        /// </summary>
        Task<CameraAllowedMoves> GetMovementStatusAsync(int streamId);
    }
}
