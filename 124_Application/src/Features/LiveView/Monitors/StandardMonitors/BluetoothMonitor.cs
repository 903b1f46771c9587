/*
 * Reads one Bluetooth snapshot and encodes it as a comma-separated list of key:value pairs, with
 * flags written as 1 or 0. For example, enabled, not connected, two bonded devices and the name
 * My,Phone give "on:1,conn:0,bonded:2,name:My_Phone". A missing snapshot becomes FailedToCollect.
 */
using System.Text;
using Application.Abstractions;
using Application.Features.LiveView.Abstractions;
using Application.Features.LiveView.Contracts;
using Application.Features.LiveView.Contracts.Outgoing;
using Application.Features.LiveView.Errors;
using Domain.Enums;
using Domain.ValueObjects;

namespace Application.Features.LiveView.Monitors.StandardMonitors;

public sealed class BluetoothMonitor : IPeriodicMonitor<BluetoothInfo>
{
    private readonly IExternalApi<BluetoothInfo> _api;

    public BluetoothMonitor(IExternalApi<BluetoothInfo> api)
    {
        _api = api;
    }

    public void Initialize(TopicIdentifier topic)
    {
    }

    public async Task<LiveViewResult> Monitor()
    {
        var item = await _api.Fetch().FirstOrDefaultAsync();

        if (item == null)
        {
            return new LiveViewResult(LiveViewErrors.FailedToCollect);
        }

        var builder = new StringBuilder()
            .Append($"on:{(item.IsEnabled ? 1 : 0)}")
            .Append($",conn:{(item.IsConnected ? 1 : 0)}")
            .Append($",bonded:{item.BondedCount}");

        // The name pair is omitted entirely when the name is null or empty.
        if (!string.IsNullOrEmpty(item.ConnectedName))
        {
            // Commas in the name are replaced so the name cannot add a false pair separator to the
            // string.
            builder.Append($",name:{item.ConnectedName.Replace(",", "_")}");
        }

        return new LiveViewResult(builder.ToString());
    }

    public Task Flush() => Task.CompletedTask;
}
