/*
 * Reports storage use. Monitor returns UsedPercentage from the first StorageInfo fetched through
 * the injected API, or FailedToCollect when nothing comes back. Initialize and Flush are no-ops.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;
using System.Linq;
using System.Threading.Tasks;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

#region 28. Monitors/StandardMonitors/UsedStorageMonitor.cs
public sealed class UsedStorageMonitor : IPeriodicMonitor<StorageInfo>
{
    private readonly IExternalApi<StorageInfo> _api;

    public UsedStorageMonitor(IExternalApi<StorageInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
       
    }

    public async Task<LiveViewResult> Monitor()
    {
        // Only the first StorageInfo is used, and any further items from Fetch are ignored.
        var result = await _api.Fetch().FirstOrDefaultAsync();
        return result is null ? new(LiveViewErrors.FailedToCollect)
            : new(result.UsedPercentage);
    }

    public Task Flush()
    {
        return Task.CompletedTask;
    }
}
#endregion
