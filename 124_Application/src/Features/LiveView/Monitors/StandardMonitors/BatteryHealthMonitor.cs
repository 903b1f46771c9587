/*
 * Reads one battery snapshot from the external API and reports its HealthLevel. A missing snapshot
 * or a HealthLevel of -1 becomes FailedToCollect. Initialize and Flush do nothing, so each call is
 * independent.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryHealthMonitor : IPeriodicMonitor<BatteryInfo>
{
    private readonly IExternalApi<BatteryInfo> _api;

    public BatteryHealthMonitor(IExternalApi<BatteryInfo> api)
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

        var value = item.HealthLevel;

        // -1 is treated as a failed reading rather than a value.
        if (value == -1)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(value);
    }

    public Task Flush() => Task.CompletedTask;
}
