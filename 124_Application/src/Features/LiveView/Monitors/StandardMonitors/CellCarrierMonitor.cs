/*
 * Reads one cellular snapshot and reports its Carrier name. The literal "NO_CARRIER" is treated as
 * a failure, just like a missing value.
 */
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.Enums;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class CellCarrierMonitor : IPeriodicMonitor<CellularInfo>
{
    private readonly IExternalApi<CellularInfo> _api;

    public CellCarrierMonitor(IExternalApi<CellularInfo> api)
    {
        _api = api;
    }

    public void Initialize(Contracts.TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        var item = await _api.Fetch().FirstOrDefaultAsync();

        // The null-conditional folds a missing snapshot and a null carrier into one check.
        var value = item?.Carrier;

        // A missing snapshot, a null carrier and the exact string "NO_CARRIER" all give
        // FailedToCollect.
        if (value is null or "NO_CARRIER")
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        return new LiveViewResult(value);
    }

    public Task Flush() => Task.CompletedTask;
}
