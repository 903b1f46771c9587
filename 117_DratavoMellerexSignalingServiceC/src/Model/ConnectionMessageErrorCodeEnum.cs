/*
 * Lists failure reasons; None is 0, so it is the enum's default value.
 */
namespace Dratavo.Mellerex.SignalingService.Common.Model;

public enum ConnectionMessageErrorCodeEnum
{
    None,
    RequesterDisconnected,
    RequestTimedOut,
    PeerDisconnected
}
