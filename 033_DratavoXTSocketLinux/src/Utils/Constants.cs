/*
 * Prefix of producer socket paths; discovery strips it to recover program IDs.
 */
namespace Dratavo.XTSocket.Linux.Utils;

internal static class Constants
{
    public const string UDS_PREFIX = "/tmp/net.dratavo.";
}
