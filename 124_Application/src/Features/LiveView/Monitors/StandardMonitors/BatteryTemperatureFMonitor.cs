/*
 * Reads one battery snapshot from the external API and reports its TemperatureF value. A missing
 * snapshot and the -1 sentinel both become FailedToCollect. Initialize and Flush do nothing, so
 * each Monitor call stands alone.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BatteryTemperatureFMonitor : IPeriodicMonitor<BatteryInfo>
{
    private readonly IExternalApi<BatteryInfo> _api;

    public void Initialize(Contracts.TopicIdentifier topic)
    {
    }

    public BatteryTemperatureFMonitor(IExternalApi<BatteryInfo> api)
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

        // The value is reported as read, with no conversion or rounding.
        var value = item.TemperatureF;

        // A value of exactly -1 is reported as FailedToCollect, so that reading never
        // reaches the feed.
        if (value == -1)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(value);
    }

    public Task Flush() => Task.CompletedTask;
}
