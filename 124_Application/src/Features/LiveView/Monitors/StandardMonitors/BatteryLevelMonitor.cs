/*
 * Reads one battery snapshot from the external API and reports its Level. Only a missing snapshot
 * becomes FailedToCollect. Initialize and Flush do nothing.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryLevelMonitor : IPeriodicMonitor<BatteryInfo>
{
    private readonly IExternalApi<BatteryInfo> _api;

    public BatteryLevelMonitor(IExternalApi<BatteryInfo> api)
    {
        _api = api;
    }

    public void Initialize(Contracts.TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        var value = await _api.Fetch().FirstOrDefaultAsync();

        if (value == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        // Unlike the other battery monitors here, Level is passed through with no -1 check.
        return new LiveViewResult(value.Level);
    }

    public Task Flush() => Task.CompletedTask;
}
