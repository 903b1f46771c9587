/*
 * Camera move commands; Get is another name for GetMovementStatus, value 1.
 */
#nullable enable

namespace Dratavo.DorriRo.VideoAgent.Contracts.Models.PTZ;

public enum CameraMoveType
{
    Undefined = 0,
    GetMovementStatus,

    Stop,
    Left,
    Up,
    Right,
    Down,
    ZoomIn,
    ZoomOut,
    Get = GetMovementStatus
}
