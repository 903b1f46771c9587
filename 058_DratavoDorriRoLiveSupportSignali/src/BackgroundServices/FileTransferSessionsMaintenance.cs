/*
 * Runs a loop for the host's lifetime that asks the file transfer service to update session
 * progress and then waits before asking again. The wait length depends on whether the update
 * reports active sessions, and cancelling the host's stopping token ends the loop.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Extensions.Hosting;
using Dratavo.DorriRo.LiveSupport.SignalingService.Common.Interfaces;

namespace Dratavo.DorriRo.LiveSupport.SignalingService.Host.Common.BackgroundServices
{
    internal class FileTransferSessionsMaintenance : BackgroundService
    {
        private readonly IFileTransferService fileTransferService;

        public FileTransferSessionsMaintenance(IFileTransferService fileTransferService)
        {
            this.fileTransferService = fileTransferService;
        }

        protected override Task ExecuteAsync(CancellationToken stoppingToken)
        {
            return DoWork(stoppingToken);

            // DoWork is called with stoppingToken itself, so both checks in the loop condition
            // read the same token.
            async Task DoWork(CancellationToken cancellationToken)
            {
                while (!cancellationToken.IsCancellationRequested && !stoppingToken.IsCancellationRequested)
                {
                    try
                    {
                        bool hasActiveSessions = await fileTransferService.UpdateSessionsProgress(cancellationToken);
                        // A true result waits 10 * 1000 = 10,000 ms before the next update, and a
                        // false result waits only 100 ms.
                        await Task.Delay(hasActiveSessions ? 10 * 1000 : 100, cancellationToken);
                    }
                    catch (TaskCanceledException)
                    {
                        // Cancellation during the update or the delay ends the loop normally; any
                        // other exception escapes DoWork and faults the returned task.
                        break;
                    }
                }
            }
        }
    }
}
