/*
 * Keeps a VPN connection in step with VpnConfig, at startup and on each config change. When there
 * are no config entries, it sends a stop command through MediatR and stops the VPN. Otherwise it
 * starts the VPN and sends a start command built from all entries. Stopping the host sends the
 * stop command and stops the VPN before the base shutdown.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Application.Abstractions;
using Application.Core.Options.ServerConfigs;
using Application.Core.Vpn;
using Application.Core.Vpn.Contracts;
using MediatR;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace PRIDARA.Service.Workers;

class VpnXtSockWorker(ILogger<VpnXtSockWorker> logger,
    IVpnConnection vpn, 
    IOptionsMonitor<VpnConfig> vpnConfig, 
    ISender sender) : BackgroundService
{
    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        logger.LogInformation("Starting VPN XT Socket worker: {TokenStatus}",
            !stoppingToken.IsCancellationRequested);
        
        if (stoppingToken.IsCancellationRequested) return;
        
        logger.LogDebug("Waiting for VPN profile");

        // The async lambda runs as async void, so every exception is caught inside it; the
        // callback is registered before the first start, so config changes made during startup are
        // also handled.
        vpnConfig.OnChange(async _ =>
        {
            try
            {
                await StartVpnConnection(stoppingToken);
            }
            catch (Exception e)
            {
                logger.LogError(e, "Failed to apply VPN config change");
            }
        });

        await StartVpnConnection(stoppingToken);
    }

    async Task StartVpnConnection(CancellationToken token)
    {
        // The empty-config path runs before the cancellation check, so an empty config still stops
        // the VPN even after shutdown has begun.
        if (vpnConfig.CurrentValue.VpnConfigData.Length == 0)
        {
            await sender.Send(new VpnStopMessageCommand(), token);
            
            await vpn.StopAsync(token);
            
            return;
        }

        if (token.IsCancellationRequested) return;

        await vpn.StartAsync(token);
            
        var cmd = new VpnStartMessageCommand
        {
            DeviceIds = vpnConfig.CurrentValue.VpnConfigData.SelectMany(it => it.DeviceIds).Distinct().ToList(),
            Period = vpnConfig.CurrentValue.VpnConfigData.Min(it => it.VpnBacklogSize)
        };

        await sender.Send(cmd, token);
    }

    public override async Task StopAsync(CancellationToken cancellationToken)
    {
        logger.LogDebug("Stopping VPN connection");

        await sender.Send(new VpnStopMessageCommand(), cancellationToken);

        await vpn.StopAsync(cancellationToken);
        
        await base.StopAsync(cancellationToken);
    }
}
