/*
 * Provides the Linux memory service. FetchTotalMemorySize writes a debug message and returns 0, so
 * callers see a total memory size of zero.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

internal class MemoryLinuxApi : IMemoryApi
{
    private readonly ILogger<MemoryLinuxApi> logger;

    public MemoryLinuxApi(ILogger<MemoryLinuxApi>? logger = null)
    {
        this.logger = logger ?? NullLogger<MemoryLinuxApi>.Instance;
    }

    public long FetchTotalMemorySize()
    {
        logger.LogDebug("Memory Api is not implemented for Linux.");
        return 0L;
    }
}
