/*
 * Finds producer program IDs by listing files in /tmp whose full path starts with the shared
 * prefix and stripping that prefix, so /tmp/net.dratavo.abc yields abc.
 */
using Dratavo.XTSocket.Common.Interfaces;
using Dratavo.XTSocket.Linux.Utils;

namespace Dratavo.XTSocket.Linux.Controllers;

internal class LinuxDiscoverController : IDiscoverController
{
    public List<string> ActiveProducers()
    {
        return Directory.GetFiles("/tmp")
            .Where(x => x.StartsWith(Constants.UDS_PREFIX))
            .Select(str => str[Constants.UDS_PREFIX.Length..])
            .ToList();
    }
}
