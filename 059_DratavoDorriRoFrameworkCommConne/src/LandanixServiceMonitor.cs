/*
 * Periodically rebalances devices across LANDANIX servers when the LandanixDevicesBalancing
 * feature toggle is on. Start launches a background loop that waits CheckInterval and then calls
 * Rebalance. Rebalance polls every server's device count in parallel, hands the results to
 * DeviceBalancer, and sends disconnect commands. Stop only clears the flag that the loop checks.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Config;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;
using Dratavo.DorriRo.Framework.Core;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient;

public class LandanixServiceMonitor
{
    private static readonly log4net.ILog s_log = log4net.LogManager.GetLogger(typeof(DeviceBalancer));
    private readonly ILandanixServiceClient _landanixClient;
    private readonly LandanixBalancingConfig _config;
    private bool _run;

    public LandanixServiceMonitor(ILandanixServiceClient landanixClient, LandanixBalancingConfig config)
    {
        _landanixClient = landanixClient;
        _config = config;
    }

    public bool Start()
    {
        if (!FeatureToggles.IsEnabled("LandanixDevicesBalancing"))
        {
            s_log.Info("LANDANIX devices balancing is disabled.");
            return false;
        }

        s_log.Info("LANDANIX devices balancing is enabled, starting XASes monitor");

        _run = true;
        // Not awaited, so Start returns true while the loop keeps running in the background.
        Monitor();

        return true;
    }

    public void Stop()
    {
        _run = false;
    }

    public async Task Rebalance()
    {
        // Counts are requested from all servers at once; a null response marks the server offline,
        // with a device count of 0 and a null tick.
        var balancingData = await Task.WhenAll(_landanixClient.LandanixServers.Select(async server =>
        {
            var response = await _landanixClient.GetConnectedDeviceCount(server.Id, (int)_config.LandanixDataReceiveTimeout.TotalMilliseconds);
            s_log.Debug($"LANDANIX #{server.Id} is {(response is not null ? "online" : "offline")} with {response?.DeviceCount} devices");

            return new BalancingData(server.Id, response is not null, server.DevicePercentage, new [] { server.Address })
            {
                DeviceCount = response?.DeviceCount ?? 0,
                SelectedSystemTick = response?.SelectedServerTick
            };
        }).ToList());

        var deviceBalancer = new DeviceBalancer(balancingData);
        // A false result means no rebalance is needed, so no command is sent.
        if (!deviceBalancer.Rebalance(_config.TolerableImbalancePercentage, _config.MaxDevicesToDisconnect))
        {
            return;
        }

        var balancePriority = deviceBalancer.GetServerPriorities();

        foreach (var data in balancingData)
        {
            // send command only if nothing changed since rebalancing
            if (data.DeviceToDisconnect <= 0 || data.SelectedSystemTick != _landanixClient.GetSystemTick())
            {
                continue;
            }

            _landanixClient.SendServerConnectionRebalanceCommand(data.ServerId, data.DeviceToDisconnect, balancePriority);
            s_log.Debug($"Sending device balancing command to LANDANIX {data.ServerId}.");
        }
    }

    private async Task Monitor()
    {
        do
        {
            try
            {
                // The delay comes first, so the first rebalance happens one CheckInterval after
                // Start; after Stop, the current wait and rebalance still finish before the loop
                // exits.
                await Task.Delay(_config.CheckInterval);
                await Rebalance();
            }
            catch (Exception ex)
            {
                // Failures are logged and the loop goes on to its next check.
                s_log.Error("Failed to rebalance LANDANIX devices", ex);
            }
        }
        while (_run);
    }
}
