/*
 * Reads one battery snapshot from the external API and reports its Health value as the live view
 * result. A missing snapshot or a Health of -1 becomes FailedToCollect. Initialize and Flush do
 * nothing, so each Monitor call stands on its own.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryCurrentCapacityMonitor : IPeriodicMonitor<BatteryInfo>
{
    private readonly IExternalApi<BatteryInfo> _api;

    public void Initialize(Contracts.TopicIdentifier topic)
    {
    }

    public BatteryCurrentCapacityMonitor(IExternalApi<BatteryInfo> api)
    {
        _api = api;
    }

    public async Task<LiveViewResult> Monitor()
    {
        // Only the first item the API yields is used; an empty sequence gives null.
        var item = await _api.Fetch().FirstOrDefaultAsync();

        if (item == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        var value = item.Health;

        // -1 is treated as a failed reading, not as a value to report.
        if (value == -1)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(value);
    }

    public Task Flush() => Task.CompletedTask;
}
