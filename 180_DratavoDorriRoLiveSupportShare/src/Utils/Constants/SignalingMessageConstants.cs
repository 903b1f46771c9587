/*
 * Signaling defaults: a 360-second (6-minute) client keep-alive and 250 concurrent connects.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants
{
    public static class SignalingMessageConstants
    {
        public const int DefaultClientKeepAliveInSec = 360;
        public const int DefaultMaxConcurrentSignalingConnects = 250;
    }
}
