/*
 * Reports a reboot count. Monitor counts every RebootInfo the injected API's Fetch yields and
 * returns that number, which is zero when the fetch is empty. Initialize and Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Domain.ValueObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 23. Monitors/StandardMonitors/RebootCountMonitor.cs
public sealed class RebootCountMonitor : IPeriodicMonitor<RebootInfo>
{
    private readonly IExternalApi<RebootInfo> _rebootApi;

    public RebootCountMonitor(IExternalApi<RebootInfo> rebootApi)
    {
        _rebootApi = rebootApi;
    }
    
    public void Initialize(TopicIdentifier topic)
    {
    }
    
    public async Task<LiveViewResult> Monitor()
    {
        // Unlike the other API-backed monitors, this walks the whole fetch rather than taking the
        // first item, and it never returns FailedToCollect.
        var count = await _rebootApi.Fetch().CountAsync();

        return new(count);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
