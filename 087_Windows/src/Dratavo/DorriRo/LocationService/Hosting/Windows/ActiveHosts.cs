/*
 * Holds a thread-safe, case-insensitive registry of named hosts, filled in batches and read
 * through a live read-only view.
 */
using System.Collections.Concurrent;
using Microsoft.Extensions.Hosting;

namespace Dratavo.DorriRo.LocationService.Hosting.Windows;

internal interface IActiveHosts
{
    IReadOnlyDictionary<string, IHost> Hosts { get; }

    void AddHosts(IEnumerable<(string hostName, IHost? host)> hosts);
}

internal sealed class ActiveHosts : IActiveHosts
{
    private readonly ConcurrentDictionary<string, IHost> _hosts = new(StringComparer.OrdinalIgnoreCase);

    public IReadOnlyDictionary<string, IHost> Hosts => _hosts;

    public void AddHosts(IEnumerable<(string hostName, IHost? host)> hosts)
    {
        foreach (var (hostName, host) in hosts)
        {
            if (host is not null)
            {
                // Null hosts are skipped, and TryAdd keeps the first host for a name, so "location
                // service" arriving after "Location Service" is dropped.
                _ = _hosts.TryAdd(hostName, host);
            }
        }
    }
}
