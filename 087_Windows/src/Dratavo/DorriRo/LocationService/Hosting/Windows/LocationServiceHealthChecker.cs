/*
 * Gathers results from every IHealthChecker in each active host under one shared 30-second token,
 * and collapses any failure into one unhealthy entry.
 */
using Microsoft.Extensions.DependencyInjection;
using Dratavo.DorriRo.LocationService.Framework.Contracts.HealthChecking;

namespace Dratavo.DorriRo.LocationService.Hosting.Windows;

internal sealed class LocationServiceHealthChecker : ILocationServiceHealthChecker
{
    private static readonly TimeSpan Timeout = TimeSpan.FromSeconds(30);
    private readonly IActiveHosts _activeHosts;

    public LocationServiceHealthChecker(IActiveHosts activeHosts)
    {
        _activeHosts = activeHosts;
    }

    public async Task<HealthCheck[]> Check()
    {
        using CancellationTokenSource cts = new(Timeout);
        try
        {
            var tasks = _activeHosts.Hosts.SelectMany(
                host => host.Value.Services
                    .GetServices<IHealthChecker>()).Select(
                checker => checker.Check(cts.Token)).ToHashSet();
            // If there are no hosts or no checkers, WhenAll over an empty set returns an empty
            // array.
            return await Task.WhenAll(tasks);
        }
        catch (Exception ex)
        {
            // An exception from gathering the checkers or from any single check throws away the
            // other results and reports only this entry, carrying its message.
            return [
                new HealthCheck(
                    HealthCheckTypes.Api,
                    "Location Service",
                    ex.Message,
                    HealthCheckResult.Unhealthy)
            ];
        }
    }
}
