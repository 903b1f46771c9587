/*
 * Counts device drops recorded in the last 24 hours. Every DeviceDropEntity is loaded from the
 * repository, and those created after UtcNow minus one day are counted in memory. Initialize and
 * Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Domain.Entities;
using Domain.ValueObjects;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 26. Monitors/StandardMonitors/TotalDropMonitor.cs
public sealed class TotalDropMonitor : IPeriodicMonitor<DeviceDropInfo>
{
    private readonly IGenericRepository<DeviceDropEntity> _repository;

    public TotalDropMonitor(IGenericRepository<DeviceDropEntity> repository)
    {
        _repository = repository;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var drops = await _repository.GetAll();
        // The count covers one day only. An entry exactly 24 hours old falls outside the strict
        // comparison below and is not counted.
        var oneDayAgo = DateTimeOffset.UtcNow.Subtract(TimeSpan.FromDays(1));
        
        int count = drops.Count(x => x.CreatedAt > oneDayAgo);
        
        return new(count);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
