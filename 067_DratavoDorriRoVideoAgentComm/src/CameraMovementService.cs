/*
 * Controls an ONVIF PTZ camera through a SharpOnvifClient PTZ client and a media profile.
 * GetMovementStatusAsync reads the camera's position and compares each axis with the profile's
 * configured limits to report which directions can still move. StopCameraMovementAsync halts pan,
 * tilt and zoom, then returns that same status. MoveCameraAsync builds a single-axis velocity from
 * the profile's default speed and starts a continuous move. Problems with the move type, the speed
 * or the move response are logged rather than thrown.
 */
using Microsoft.Extensions.Logging;
using SharpOnvifClient.Media;
using SharpOnvifClient.PTZ;
using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using PTZSpeed = SharpOnvifClient.PTZ.PTZSpeed;
using Vector1D = SharpOnvifClient.PTZ.Vector1D;
using Vector2D = SharpOnvifClient.PTZ.Vector2D;
using Profile = SharpOnvifClient.Media.Profile;

namespace Dratavo.DorriRo.VideoAgent.Comm;

/// <summary>
/// Service for controlling the physical movement of PTZ cameras
/// </summary>
public class CameraMovementService : ICameraMovementService
{
    private readonly ILogger<CameraMovementService> _logger;
    /// <summary>
    /// A position within 0.001 of a limit counts as being at that limit. For example, with a max of
    /// 1.0 and x at 0.9995, the difference of 0.0005 is not above the tolerance, so that direction
    /// is reported as not allowed.
    /// </summary>
    private const float MoveTolerance = 0.001f;

    public CameraMovementService(ILogger<CameraMovementService> logger)
    {
        _logger = logger;
    }

    /// <summary>
    /// Requests the current status of a PTZ camera.
    /// </summary>
    public async Task<CameraAllowedMoves> GetMovementStatusAsync(PTZ ptzServiceClient, Profile mediaProfile)
    {
        ArgumentNullException.ThrowIfNull(ptzServiceClient);
        ArgumentNullException.ThrowIfNull(mediaProfile);

        // The profile must carry a PTZ configuration, because its limit properties are read from
        // it without a null check.
        var ptzConfig = mediaProfile.PTZConfiguration;
        // If the status or any part of its position is missing, every direction that depends on it
        // comes out false.
        var cameraPosition = await ptzServiceClient.GetStatusAsync(mediaProfile.token);
        // Right, Up and ZoomIn compare the coordinate against the range maximum, while Left, Down
        // and ZoomOut compare it against the minimum.
        return new CameraAllowedMoves
        {
            Right = IsMoveAllowed(
                ptzConfig.PanTiltLimits?.Range?.XRange?.Max,
                cameraPosition?.Position?.PanTilt?.x),
            Left = IsMoveAllowed(
                ptzConfig.PanTiltLimits?.Range?.XRange?.Min,
                cameraPosition?.Position?.PanTilt?.x),
            Up = IsMoveAllowed(
                ptzConfig.PanTiltLimits?.Range?.YRange?.Max,
                cameraPosition?.Position?.PanTilt?.y),
            Down = IsMoveAllowed(
                ptzConfig.PanTiltLimits?.Range?.YRange?.Min,
                cameraPosition?.Position?.PanTilt?.y),
            ZoomIn = IsMoveAllowed(
                ptzConfig.ZoomLimits?.Range?.XRange?.Max,
                cameraPosition?.Position?.Zoom?.x),
            ZoomOut = IsMoveAllowed(
                ptzConfig.ZoomLimits?.Range?.XRange?.Min,
                cameraPosition?.Position?.Zoom?.x)
        };
    }

    /// <summary>
    /// Stops a PTZ camera movement.
    /// </summary>
    public async Task<CameraAllowedMoves> StopCameraMovementAsync(PTZ ptzServiceClient, Profile mediaProfile)
    {
        ArgumentNullException.ThrowIfNull(ptzServiceClient);
        ArgumentNullException.ThrowIfNull(mediaProfile);

        // Passing true for both flags stops pan/tilt and zoom together. The status is then read
        // again so the caller gets the allowed moves after the stop.
        await ptzServiceClient.StopAsync(mediaProfile.token, true, true);

        // Return the current status and allowed moves
        return await GetMovementStatusAsync(ptzServiceClient, mediaProfile);
    }

    /// <summary>
    /// Moves the camera based on the specified move type
    /// </summary>
    /// <param name="streamId">Camera stream id</param>
    /// <param name="ptzServiceClient">PTZ service client</param>
    /// <param name="mediaProfile">Media profile</param>
    /// <param name="moveType">Type of camera movement</param>
    /// <returns>Task representing the asynchronous operation</returns>
    public async Task MoveCameraAsync(int streamId, PTZ ptzServiceClient, Profile mediaProfile,
        CameraMoveType moveType)
    {
        ArgumentNullException.ThrowIfNull(ptzServiceClient);
        ArgumentNullException.ThrowIfNull(mediaProfile);

        var ptzConfig = mediaProfile.PTZConfiguration;
        // The profile's default speed is used as the move velocity, and only the sign changes with
        // the direction.
        var defaultSpeeds = ptzConfig.DefaultPTZSpeed;
        PTZSpeed? ptzSpeed;
        // Each move type yields a velocity on one axis only. For example, Left with a default pan
        // speed of 0.5 gives PanTilt x = -0.5 and y = 0.
        switch (moveType)
        {
            case CameraMoveType.Right:
                ptzSpeed = GetPanSpeed(defaultSpeeds, positiveDirection: true);
                break;
            case CameraMoveType.Left:
                ptzSpeed = GetPanSpeed(defaultSpeeds, positiveDirection: false);
                break;
            case CameraMoveType.Up:
                ptzSpeed = GetTiltSpeed(defaultSpeeds, positiveDirection: true);
                break;
            case CameraMoveType.Down:
                ptzSpeed = GetTiltSpeed(defaultSpeeds, positiveDirection: false);
                break;
            case CameraMoveType.ZoomIn:
                ptzSpeed = GetZoomSpeed(defaultSpeeds, positiveDirection: true);
                break;
            case CameraMoveType.ZoomOut:
                ptzSpeed = GetZoomSpeed(defaultSpeeds, positiveDirection: false);
                break;
            // An unrecognised enum value is logged, and the method returns without contacting the
            // camera.
            default:
                _logger.LogError("Invalid move type ({MoveType}) for camera for stream session XVA#{StreamId}",
                    moveType, streamId);
                return;
        }

        // The speed is null when the profile's default speed lacks the needed axis, such as no
        // Zoom for a zoom move.
        if (ptzSpeed == null)
        {
            _logger.LogError("Unsupported move type ({MoveType}) for camera for stream session XVA#{StreamId}",
                moveType, streamId);
            return;
        }

        // No timeout is passed, so how long the move lasts is left to the device.
        // StopCameraMovementAsync ends it.
        var ptzReq = new ContinuousMoveRequest(mediaProfile.token, ptzSpeed, null);
        var response = await ptzServiceClient.ContinuousMoveAsync(ptzReq);
        // A null response is only logged, and the caller gets no exception.
        if (response == null)
        {
            _logger.LogError("Failed to move camera for stream XVA#{StreamId}", streamId);
        }
    }

    private static bool IsMoveAllowed(float? limitPosition, float? position)
    {
        if (limitPosition == null || position == null)
        {
            return false;
        }

        // The comparison uses the absolute difference, so one check serves both max and min
        // limits.
        return Math.Abs(limitPosition.Value - position.Value) > MoveTolerance;
    }

    private static PTZSpeed? GetPanSpeed(SharpOnvifClient.Media.PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.PanTilt == null)
        {
            return null;
        }

        // Tilt is set to zero so that the move is purely horizontal.
        return new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                x = positiveDirection ? defaultSpeeds.PanTilt.x : -defaultSpeeds.PanTilt.x,
                y = 0f
            }
        };
    }

    private static PTZSpeed? GetTiltSpeed(SharpOnvifClient.Media.PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.PanTilt == null)
        {
            return null;
        }

        // Pan is set to zero so that the move is purely vertical.
        return new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                x = 0f,
                y = positiveDirection ? defaultSpeeds.PanTilt.y : -defaultSpeeds.PanTilt.y
            }
        };
    }

    private static PTZSpeed? GetZoomSpeed(SharpOnvifClient.Media.PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.Zoom == null)
        {
            return null;
        }

        // Only Zoom is set, and PanTilt is left unset.
        return new PTZSpeed
        {
            Zoom = new Vector1D
            {
                x = positiveDirection ? defaultSpeeds.Zoom.x : -defaultSpeeds.Zoom.x
            }
        };
    }
}
