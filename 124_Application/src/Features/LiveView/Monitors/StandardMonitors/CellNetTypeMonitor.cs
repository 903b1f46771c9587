/*
 * Reads one cellular snapshot and reports its NetType. A missing snapshot and a null NetType are
 * both reported as FailedToCollect. Initialize and Flush do nothing, so each Monitor call stands
 * alone.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.Enums;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class CellNetTypeMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellNetTypeMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        // Only the first item the API yields is used; an empty sequence gives null.
        var item = await _api.Fetch().FirstOrDefaultAsync();

        if (item == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        // A snapshot can lack a network type, so this is checked separately from the snapshot
        // itself.
        if (item.NetType == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(item.NetType);
    }

    public Task Flush() => Task.CompletedTask;
}
