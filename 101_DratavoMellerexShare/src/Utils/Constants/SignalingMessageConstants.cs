/*
 * Signaling defaults: a keep-alive of 360 seconds (six minutes) and at most 250 concurrent
 * connects.
 */
namespace Dratavo.Mellerex.Share.Utils.Constants
{
    public static class SignalingMessageConstants
    {
        public const int DefaultClientKeepAliveInSec = 360;

        public const int DefaultMaxConcurrentSignalingConnects = 250;
    }
}
