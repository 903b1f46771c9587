/*
 * Counts device drops recorded within the last hour. Every DeviceDropEntity is loaded from the
 * repository on each poll, and the time filter runs afterwards in memory. Initialize and Flush do
 * nothing.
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

#region 20. Monitors/StandardMonitors/HourlyDropMonitor.cs
public sealed class HourlyDropMonitor : IPeriodicMonitor<DeviceDropInfo>
{
    private readonly IGenericRepository<DeviceDropEntity> _repository;

    public HourlyDropMonitor(IGenericRepository<DeviceDropEntity> repository)
    {
        _repository = repository;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        var drops = await _repository.GetAll();
        // The cutoff is strict. With now at 12:00 UTC, a drop created at exactly 11:00:00 is not
        // counted, but one at 11:00:01 is.
        var oneHour = DateTimeOffset.UtcNow.Subtract(TimeSpan.FromHours(1));
        
        int count = drops.Count(x => x.CreatedAt > oneHour);
        
        return new(count);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
