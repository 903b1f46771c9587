/*
 * Contract for one cleanup round, returned as a task and cancellable through the token passed in.
 */
namespace Dratavo.DorriRo.LocationService.Hosting.Server.Cleanup;

public interface ICleanupService
{
    /// <summary>
    /// Performs data cleanup operations.
    /// </summary>
    /// <param name="stoppingToken">A cancellation token that can be used to cancel an ongoing cleanup operation.</param>
    Task CleanAsync(CancellationToken stoppingToken);
}
