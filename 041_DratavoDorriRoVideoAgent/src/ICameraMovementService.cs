/*
 * Declares camera movement for a stream session: starting a move in a direction, stopping it, and
 * reading the movement status. Stopping and status both return the camera's allowed moves.
 */
using Microsoft.Extensions.Logging;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.Media;
using Dratavo.DorriRo.VideoAgent.Model;
using Dratavo.DorriRo.VideoAgent.ONVIF;

namespace Dratavo.DorriRo.VideoAgent;

public interface ICameraMovementService
{
    Task MoveCameraAsync(CameraStreamSessionContext session, CameraMoveType moveType);
    Task<CameraAllowedMoves> StopCameraMovementAsync(CameraStreamSessionContext session);
    Task<CameraAllowedMoves> GetMovementStatusAsync(CameraStreamSessionContext session);
}
