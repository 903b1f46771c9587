/*
 * Reports the Firehose listener's health from the state of its background ExecuteTask: not started
 * is Unhealthy, still pending is Healthy, and anything else is Critical.
 */
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

namespace Dratavo.DorriRo.LocationService.DataAdapters.Cisco.Position.Firehose;

internal sealed class CiscoFirehoseHealthChecker : IHealthChecker
{
    private readonly CiscoFirehoseListener _listener;

    internal const string Name = "Cisco.Firehose";

    public CiscoFirehoseHealthChecker(CiscoFirehoseListener listener)
    {
        _listener = listener;
    }

    public Task<HealthCheck> Check(CancellationToken token)
    {
        // ExecuteTask stays null until the hosted service has been started, so this case is
        // reported as Unhealthy rather than Critical.
        if (_listener.ExecuteTask == null)
        {
            return CreateResult("not started", HealthCheckResult.Unhealthy);
        }

        return IsTaskFailed(_listener.ExecuteTask)
            ? CreateResult($"not running ({_listener.ExecuteTask.Status})", HealthCheckResult.Critical)
            : CreateResult("running", HealthCheckResult.Healthy);
    }

    private static Task<HealthCheck> CreateResult(string message, HealthCheckResult healthCheckResult)
    {
        return Task.FromResult(
            new HealthCheck(
                HealthCheckTypes.Api,
                Name,
                "Cisco Firehose Listener is " + message,
                healthCheckResult
            )
        );
    }

    /// <summary>
    /// Only the three pending states count as alive. RanToCompletion, Canceled, Faulted and any
    /// other status count as failed, so even a listener loop that ended normally reports Critical.
    /// </summary>
    private static bool IsTaskFailed(Task task)
    {
        switch (task.Status)
        {
            case TaskStatus.Running:
            case TaskStatus.WaitingForActivation:
            case TaskStatus.WaitingToRun:
                return false;
            default:
                return true;
        }
    }
}
