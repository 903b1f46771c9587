/*
 * Reports how many network records fall in the hour ending now. It builds a one-hour TimePeriod
 * and counts whatever the repository returns for it. Initialize and Flush are no-ops.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.OI.Cook;
using Domain.Entities;
using Domain.ValueObjects;
using System;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 22. Monitors/StandardMonitors/NetworkSwitchMonitor.cs
public sealed class NetworkSwitchMonitor : IPeriodicMonitor<NetworkInfo>
{
    private readonly IGenericRepository<NetworkEntity> _networkRepository;

    public NetworkSwitchMonitor(IGenericRepository<NetworkEntity> networkRepository)
    {
        _networkRepository = networkRepository;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        // Local DateTimeOffset.Now is used here, while the drop monitors use UtcNow.
        // DateTimeOffset carries its offset, so both mark the same instant.
        var now = DateTimeOffset.Now;

        var period = new TimePeriod
        {
            StartTime = now.Subtract(TimeSpan.FromHours(1)),
            EndTime = now
        };
        
        var networks = await _networkRepository.GetByPeriod(period);

        return new(networks.Count);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
