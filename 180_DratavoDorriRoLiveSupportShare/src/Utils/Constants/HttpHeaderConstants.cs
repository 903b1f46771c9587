/*
 * Holds one HTTP header name constant, X-Mc-Unsupported.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Utils.Constants
{
    public static class HttpHeaderConstants
    {
        public const string McUnsupportedHeader = "X-Mc-Unsupported";
    }
}
