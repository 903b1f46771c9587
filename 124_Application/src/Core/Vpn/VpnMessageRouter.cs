/*
 * Turns server VPN responses into scheduling changes. A JSON payload with Status "OK" and Response
 * "start" schedules the VPN cook job at the configured period, and "stop" removes that job. Null,
 * unparsable or non-OK payloads are ignored, and any other response is only logged as unsupported.
 */
using Application.Core.Options.ServerConfigs;
using Application.Core.Vpn.Contracts;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Text.Json;
using Application.Abstractions;
using Dratavo.XTSocket.Ipc.Models;

namespace Application.Core.Vpn;

public class VpnMessageRouter
{
    private readonly ITaskScheduler _scheduler;
    private ILogger<VpnMessageRouter> _logger;
    private readonly IOptionsMonitor<CookConfig> _cookOptions;

    public VpnMessageRouter(ITaskScheduler scheduler, ILogger<VpnMessageRouter> logger, IOptionsMonitor<CookConfig> cookOptions)
    {
        _scheduler = scheduler;
        _logger = logger;
        _cookOptions = cookOptions;
    }

    public void Route(XTSResponse? payload)
    {
        if (payload?.value == null) return;

        VpnResponseMessage? response;
        try
        {
            response = JsonSerializer.Deserialize<VpnResponseMessage>(payload.value);
        }
        catch (Exception e)
        {
            _logger.LogError("Invalid message received from PRIDARA.XAC: {Message}", e.Message);
            return;
        }

        // The status must equal "OK" exactly, including its case, or the message is dropped.
        if (response == null || response.Status != "OK")
        {
            return;
        }

        switch (response.Response)
        {
            case "start": 
                _logger.LogDebug("Schedule VPN cook");
                ScheduleCookers();
                break;
            
            case "stop":
                _logger.LogDebug("Remove VPN cook");
                RemoveSchedule();
                break;
                
            default:
                _logger.LogWarning($"{response.Response} is not supported.");
                break;
        }
    }

    private void RemoveSchedule()
    {
        _scheduler.RemoveJob<VpnCookJob>();
    }

    private void ScheduleCookers()
    {
        // CookerPeriod is read in minutes at the moment of scheduling; for example, 15 gives a
        // 15-minute interval. A later change to the setting applies only on the next start.
        var interval = TimeSpan.FromMinutes(_cookOptions.CurrentValue.CookerPeriod);
        _scheduler.ScheduleJob<VpnCookJob>(interval, true);
    }
}
