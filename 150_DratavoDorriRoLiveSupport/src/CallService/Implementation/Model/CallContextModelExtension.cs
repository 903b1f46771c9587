/*
 * Converts a call's established time to Unix milliseconds, or to null when it is unset.
 */
namespace Dratavo.DorriRo.LiveSupport.CallService.Implementation.Model;

public static class CallContextModelExtension
{
    public static long? GetCallEstablishedTime(this CallContextModel call)
    {
        // A Local or Unspecified DateTime is offset by the machine's local time zone.
        return call.EstablishedTime.HasValue ? new DateTimeOffset(call.EstablishedTime.Value).ToUnixTimeMilliseconds() : null;
    }
}
