/*
 * Numbers the error codes a connection message can carry, with None at 0.
 */
namespace Dratavo.DorriRo.LiveSupport.SignalingService.Common.Model
{
    public enum ConnectionMessageErrorCodeEnum
    {
        None = 0,
        RequesterDisconnected = 1,
        RequestTimedOut = 2,
        PeerDisconnected = 3,
        ConnectionNotFound = 4,
        TargetDisconnect = 5,
        /// <summary>
        /// TimedOut is 6 and Timeout is 7, so a check for one does not match the other.
        /// </summary>
        TimedOut = 6,
        Timeout = 7
    }
}
