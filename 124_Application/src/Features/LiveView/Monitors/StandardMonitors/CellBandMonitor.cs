/*
 * Reads one cellular snapshot and reports its Band. A missing snapshot and a null Band are both
 * reported as FailedToCollect. Initialize and Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class CellBandMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellBandMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(Contracts.TopicIdentifier topic)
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

        // A snapshot can arrive without a band, so this is checked separately from the snapshot
        // itself.
        if (item.Band == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(item.Band);
    }

    public Task Flush() => Task.CompletedTask;
}
