/*
 * Counts outages starting in the last hour. It loads the WifiEntity records for the hour ending
 * now and counts each switch from a connected entry to one whose Bssid is empty. Initialize and
 * Flush do nothing.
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

#region 33. Monitors/StandardMonitors/WifiDisconnectsMonitor.cs
public sealed class WifiDisconnectsMonitor : IPeriodicMonitor
{
    private readonly IGenericRepository<WifiEntity> _repository;

    public WifiDisconnectsMonitor(IGenericRepository<WifiEntity> repository)
    {
        _repository = repository;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var now = DateTimeOffset.Now;
        
        TimePeriod period = new()
        {
            StartTime = now.Subtract(TimeSpan.FromHours(1)),
            EndTime = now
        };
        
        var wifiEntries = await _repository.GetByPeriod(period);
        
        int count = 0;
        // Starting at false means an outage in the first entry is counted. The walk follows the
        // order GetByPeriod returns, so entries must be in time order for the count to mean
        // switches. Example: connected, empty, empty, connected, empty gives 2.
        bool previousOutage = false;
        foreach (var entry in wifiEntries)
        {
            bool currentOutage = entry.Bssid == Bssid.Empty.ToString();
            
            if (!previousOutage && currentOutage)
                count++;
            
            previousOutage = currentOutage;
        }
        
        return new(count);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
