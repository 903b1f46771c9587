/*
 * Provides the Linux storage service. FetchInternalStorageSize and FetchAppCacheSize each write a
 * debug message and return 0, so callers get zero for both sizes. A missing logger is replaced
 * with NullLogger.
 */
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Logging.Abstractions;
using Dratavo.XTSocket.Common.Iam.Interfaces;

namespace Dratavo.XTSocket.Linux.Iam;

internal class StorageLinuxApi : IStorageApi
{
    private readonly ILogger logger;

    public StorageLinuxApi(ILogger<StorageLinuxApi>? logger = null)
    {
        this.logger = logger ?? NullLogger<StorageLinuxApi>.Instance;
    }

    public long FetchInternalStorageSize()
    {
        logger.LogDebug("Internal storage size is not implemented for Linux.");
        return 0L;
    }


    public long FetchAppCacheSize()
    {
        logger.LogDebug("App cache size is not implemented for Linux.");
        return 0L;
    }
}
