namespace Dratavo.Mellerex.CallService.Implementation.Model;

public static class CallContextModelExtension
{
    /// <summary>
    /// Gets the call established time as a unix timestamp in milliseconds.
    /// </summary>
    public static long? GetCallEstablishedTime(this CallContextModel call)
    {
        if (!call.EstablishedTime.HasValue)
        {
            return null;
        }

        return new DateTimeOffset(call.EstablishedTime.Value).ToUnixTimeMilliseconds();
    }
}
