using Microsoft.Extensions.Logging;

using Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;
using Dratavo.DorriRo.VideoAgent.ONVIF.Clients.spec2406;

namespace Dratavo.DorriRo.VideoAgent;

/// <summary>
/// Service responsible for controlling PTZ (Pan-Tilt-Zoom) camera movements,
/// including directional commands, zoom in/out, and stop functionality.
/// </summary>
public class CameraMovementService(ILogger<CameraMovementService> logger) : ICameraMovementService
{
    private readonly ILogger<CameraMovementService> _logger = logger;

    /// <summary>
    /// Defines the tolerance value when comparing camera position to limits.
    /// </summary>
    private const float MoveTolerance = 0.001f;

    /// <inheritdoc/>
    public async Task<CameraAllowedMoves> GetMovementStatusAsync(CameraStreamSessionContext session)
    {
        Profile profile = session.OnvifMediaProfile.Profile;
        PTZConfiguration config = profile.PTZConfiguration;

        PTZStatus status = await session.OnvifClient.PtzService.Client.GetStatusAsync(profile.token);

        return new CameraAllowedMoves
        {
            Right = IsMoveAllowed(config.PanTiltLimits?.Range?.XRange?.Max, status?.Position?.PanTilt?.x),
            Left = IsMoveAllowed(config.PanTiltLimits?.Range?.XRange?.Min, status?.Position?.PanTilt?.x),
            Up = IsMoveAllowed(config.PanTiltLimits?.Range?.YRange?.Max, status?.Position?.PanTilt?.y),
            Down = IsMoveAllowed(config.PanTiltLimits?.Range?.YRange?.Min, status?.Position?.PanTilt?.y),
            ZoomIn = IsMoveAllowed(config.ZoomLimits?.Range?.XRange?.Max, status?.Position?.Zoom?.x),
            ZoomOut = IsMoveAllowed(config.ZoomLimits?.Range?.XRange?.Min, status?.Position?.Zoom?.x)
        };
    }

    /// <inheritdoc/>
    public async Task<CameraAllowedMoves> StopCameraMovementAsync(CameraStreamSessionContext session)
    {
        Profile profile = session.OnvifMediaProfile.Profile;
        await session.OnvifClient.PtzService.Client.StopAsync(profile.token, panTilt: true, zoom: true);

        return await GetMovementStatusAsync(session);
    }

    /// <inheritdoc/>
    public async Task MoveCameraAsync(
        CameraStreamSessionContext session,
        CameraMoveType moveType)
    {
        Profile profile = session.OnvifMediaProfile.Profile;

        // Default speed settings for PTZ movements
        PTZSpeed defaultSpeeds = profile.PTZConfiguration.DefaultPTZSpeed;

        // Determine movement direction
        PTZSpeed? moveSpeed = null;
        switch (moveType)
        {
            case CameraMoveType.Right:
                moveSpeed = GetPanSpeed(defaultSpeeds, true);
                break;
            case CameraMoveType.Left:
                moveSpeed = GetPanSpeed(defaultSpeeds, false);
                break;
            case CameraMoveType.Up:
                moveSpeed = GetTiltSpeed(defaultSpeeds, true);
                break;
            case CameraMoveType.Down:
                moveSpeed = GetTiltSpeed(defaultSpeeds, false);
                break;
            case CameraMoveType.ZoomIn:
                moveSpeed = GetZoomSpeed(defaultSpeeds, true);
                break;
            case CameraMoveType.ZoomOut:
                moveSpeed = GetZoomSpeed(defaultSpeeds, false);
                break;
            default:
                _logger.LogError("Invalid move type ({MoveType}) for camera for stream session XVA#{StreamId}", moveType, session.StreamId);
                return;
        }

        if (moveSpeed == null)
        {
            _logger.LogError("Unsupported move type ({MoveType}) for camera for stream session XVA#{StreamId}", moveType, session.StreamId);
            return;
        }

        ContinuousMoveRequest request = new(profile.token, moveSpeed, null);

        ContinuousMoveResponse response = await session.OnvifClient.PtzService.Client.ContinuousMoveAsync(request);

        if (response == null)
        {
            _logger.LogError("Failed to move camera for stream XVA#{StreamId}", session.StreamId);
        }
    }

    /// <summary>
    /// Determines if a camera movement is allowed by comparing the current position
    /// against configured limits. Accounts for floating-point precision using a tolerance value.
    /// </summary>
    /// <param name="limitPosition">The limit position value to compare against.</param>
    /// <param name="position">The current camera position value.</param>
    /// <returns>True if movement is allowed; otherwise, false.</returns>
    private static bool IsMoveAllowed(float? limitPosition, float? position)
    {
        if (limitPosition == null || position == null)
        {
            return false;
        }

        return Math.Abs(limitPosition.Value - position.Value) > MoveTolerance;
    }

    /// <summary>
    /// Gets the pan (horizontal) movement speed vector based on direction.
    /// </summary>
    /// <param name="defaultSpeeds">The default PTZ speed configuration.</param>
    /// <param name="positiveDirection">True for rightward movement; false for leftward.</param>
    /// <returns>A PTZ speed vector for horizontal movement.</returns>
    private static PTZSpeed? GetPanSpeed(PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.PanTilt == null)
        {
            return null;
        }

        return new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                x = positiveDirection ? defaultSpeeds.PanTilt!.x : -defaultSpeeds.PanTilt!.x,
                y = 0
            }
        };
    }

    /// <summary>
    /// Gets the tilt (vertical) movement speed vector based on direction.
    /// </summary>
    /// <param name="defaultSpeeds">The default PTZ speed configuration.</param>
    /// <param name="positiveDirection">True for upward movement; false for downward.</param>
    /// <returns>A PTZ speed vector for vertical movement.</returns>
    private static PTZSpeed? GetTiltSpeed(PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.PanTilt == null)
        {
            return null;
        }

        return new PTZSpeed
        {
            PanTilt = new Vector2D
            {
                x = 0,
                y = positiveDirection ? defaultSpeeds.PanTilt!.y : -defaultSpeeds.PanTilt!.y
            }
        };
    }

    /// <summary>
    /// Gets the zoom movement speed vector based on direction.
    /// </summary>
    /// <param name="defaultSpeeds">The default PTZ speed configuration.</param>
    /// <param name="positiveDirection">True for zoom in; false for zoom out.</param>
    /// <returns>A PTZ speed vector for zoom movement.</returns>
    private static PTZSpeed? GetZoomSpeed(PTZSpeed defaultSpeeds, bool positiveDirection)
    {
        if (defaultSpeeds.Zoom == null)
        {
            return null;
        }

        return new PTZSpeed
        {
            Zoom = new Vector1D
            {
                x = positiveDirection ? defaultSpeeds.Zoom!.x : -defaultSpeeds.Zoom!.x
            }
        };
    }
}
