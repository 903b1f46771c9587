/*
 * Reports the Aruba listener's health from the state of its ExecuteTask: Warning if no task exists
 * yet, Healthy while the task is running or waiting to run, and Critical for any other status.
 */
using System.Threading;
using System.Threading.Tasks;

using Dratavo.DorriRo.LocationService.Framework.Contracts.DataProviders;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Aruba.Position;

internal sealed class ArubaListenerHealthChecker : IHealthChecker
{
    private readonly ArubaPositionListener _listener;

    private static string Name { get; } = DataProviderType.Aruba.ToString();

    public ArubaListenerHealthChecker(ArubaPositionListener listener)
    {
        _listener = listener;
    }

    public Task<HealthCheck> Check(CancellationToken token)
    {
        // ExecuteTask stays null until the hosted listener has been started.
        var executeTask = _listener.ExecuteTask;

        // Helps when the listener isn't booted properly
        if (executeTask == null)
        {
            return Task.FromResult(new HealthCheck(HealthCheckTypes.Api, Name, "Aruba Listener is not started", HealthCheckResult.Warning));
        }

        // Any finished status, including RanToCompletion, Faulted or Canceled, falls to the
        // Critical arm, and its name is included in the message.
        return executeTask.Status switch
        {
            TaskStatus.Running or TaskStatus.WaitingForActivation or TaskStatus.WaitingToRun => Task.FromResult(new HealthCheck(HealthCheckTypes.Api, Name, "Aruba Listener is running", HealthCheckResult.Healthy)),
            _ => Task.FromResult(new HealthCheck(HealthCheckTypes.Api, Name, $"Aruba Listener is not running ({executeTask.Status})", HealthCheckResult.Critical)),
        };
    }
}
