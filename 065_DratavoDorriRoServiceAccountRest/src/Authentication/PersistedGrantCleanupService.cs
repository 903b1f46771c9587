/*
 * Runs for the host's lifetime and deletes persisted grants whose expiry is earlier than the
 * current UTC time. A pass runs immediately at start and then once per interval until the stopping
 * token is cancelled. A failed deletion is logged and rethrown, which ends the loop, so no further
 * passes run.
 */
using System;
using System.Threading;
using System.Threading.Tasks;

using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Dratavo.DorriRo.Service.Account.RestApi.Authentication
{
    public class PersistedGrantCleanupService : BackgroundService
    {
        /// <summary>
        /// 24 h × 3600 s × 1000 ms = 86,400,000 ms.
        /// </summary>
        private const int DefaultCleanupIntervalMs = 86_400_000;//every 24 hrs or 86400000ms
        private readonly IPersistedGrantDataProvider m_provider;
        private readonly ILogger<PersistedGrantCleanupService> m_logger;

        public PersistedGrantCleanupService(IPersistedGrantDataProvider provider, ILogger<PersistedGrantCleanupService> logger)
        {
            m_logger = logger;
            m_provider = provider;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return Task.Run(async () =>
            {
                while (!stoppingToken.IsCancellationRequested)
                {
                    m_logger.LogDebug("Cleaning up expired persisted grants");

                    try
                    {
                        await m_provider.DeleteByExpiryAsync(DateTime.UtcNow, stoppingToken);
                    }
                    catch(Exception exc)
                    {
                        m_logger.LogError(exc, "Error deleting expired persisted grants");
                        throw;
                    }

                    // The wait handle is signalled on cancellation, so a shutdown wakes this wait
                    // early and the loop condition then exits.
                    stoppingToken.WaitHandle.WaitOne(DefaultCleanupIntervalMs);
                }
            }, stoppingToken);
        }
    }
}
