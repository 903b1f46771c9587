/*
 * Builds a socket file path by appending the program ID to the prefix, so abc becomes
 * /tmp/net.dratavo.abc.
 */
using Dratavo.XTSocket.Linux.Utils;

namespace Dratavo.XTSocket.Linux.UnixDomainSocket;

internal static class PathUtil
{
    public static string GetSocketPath(string programId)
    {
        return Path.Combine(Constants.UDS_PREFIX + programId);
    }
}
