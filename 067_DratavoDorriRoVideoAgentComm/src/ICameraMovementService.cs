/*
 * Pan-tilt-zoom control of a stream's camera through an ONVIF PTZ client and media profile;
 * stopping and status queries return a CameraAllowedMoves value.
 */
using SharpOnvifClient.Media;
using SharpOnvifClient.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;

namespace Dratavo.DorriRo.VideoAgent.Comm;

public interface ICameraMovementService
{
    Task MoveCameraAsync(int streamId, PTZ ptzServiceClient, Profile mediaProfile, CameraMoveType moveType);
    Task<CameraAllowedMoves> StopCameraMovementAsync(PTZ ptzServiceClient, Profile mediaProfile);
    Task<CameraAllowedMoves> GetMovementStatusAsync(PTZ ptzServiceClient, Profile mediaProfile);
}
