/*
 * Sheds idle device connections so devices can reconnect elsewhere. It picks connected, unlocked
 * devices with a high enough agent build that have been inactive past a configured threshold,
 * oldest activity first. It sends each one a rebalance mux request and disconnects those that
 * answer, until the requested count is reached. A static flag lets only one rebalance run at a
 * time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Ida.Server.Common;
using Dratavo.MobiControl.DeploymentServer;
using Dratavo.Comm;

namespace Ida.Server.McMessages
{
    /// <summary>
    /// This service is responsible for disconnecting a device from Live Support Comm and letting the device connect to another SBSA.
    /// Device connections should be redistributed when the SBSA is restarted and devices are distrubuted between the available SBSA.
    /// Disconnected devices will reconnect to a lower loaded an SBSA.
    /// </summary>
    internal sealed class DeviceBalancingService : IDeviceBalancingService
    {
        /// <summary>
        /// Holds 0 when idle and 1 while a rebalance runs; because it is static, every instance
        /// shares it.
        /// </summary>
        private static int _rebalanceInProgress;
        private readonly TimeSpan _idleTimeThreshold;

        public DeviceBalancingService(IConfigurationService configSvc)
        {
            var idleTimeThresholdInMinutes = configSvc.Get().AppConfiguration.GetSection("agent_server")["device_inactivity_threshold_minutes"];
            // int.Parse throws if the setting is missing or is not a whole number, so construction
            // fails on bad configuration; for example "30" gives a 30-minute threshold.
            _idleTimeThreshold = TimeSpan.FromMinutes(int.Parse(idleTimeThresholdInMinutes));
        }

        public async Task BalanceDeviceConnections(int devicesToDisconnect, Dictionary<string, string[]> priorities)
        {
            // Claims the flag atomically; a concurrent call returns at once instead of waiting, so
            // its request is dropped.
            if (Interlocked.CompareExchange(ref _rebalanceInProgress, 1, 0) != 0)
            {
                Dratavo.Comm.Log.Debug("Rebalancing is already in progress.");
                return;
            }

            Dratavo.Comm.Log.Debug($"Starting rebalancing, about to disconnect {devicesToDisconnect} devices.");
            try
            {
                var inactivityTimeCutoff = DateTime.UtcNow - _idleTimeThreshold;
                var devices = DeviceContextManager.GetAllDevicesContexts()
                    .Where(c => {
                            Dratavo.Comm.Log.Debug($"Processing a device, {inactivityTimeCutoff}, {c.Connection.LastActiveTime}, {c.Connection.DataLink.IsConnected}, {c.IsDeviceLocked}, {c.AgentBuild}");

                        // The query is lazy, so this filter and its debug log run as the foreach
                        // below walks the devices.
                        return c.Connection.LastActiveTime < inactivityTimeCutoff && c.Connection.DataLink.IsConnected && !c.IsDeviceLocked && c.AgentBuild >= 24_00_00_000; })
                    .OrderBy(c => c.Connection.LastActiveTime);

                var devicesDisconnected =0;
                foreach (var device in devices)
                {
                    try
                    {
                        var muxMsg = DeviceMuxMsg.CreateDeviceRebalanceMsg(priorities);
                        var reply = await device.Connection.SendRequestAsync(muxMsg, 30_000); // 30 second timeout ;

                        // A null reply leaves the device connected and does not count toward the
                        // target.
                        if (reply == null)
                        {
                            continue;
                        }
                        device.Disconnect();
                        // The counter grows only after a disconnect; with devicesToDisconnect of 2
                        // the loop stops after the second one, and a value of 0 still lets one
                        // device go.
                        if (++devicesDisconnected >= devicesToDisconnect)
                        {
                            break;
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failure with one device is logged, and the loop moves on to the next
                        // device.
                        Dratavo.Comm.Log.Error("An error has occurred while sending a message to a device", ex);
                    }
                }
            }
            finally
            {
                // Runs even when the loop throws, so a failed run does not block later rebalances.
                Interlocked.Exchange(ref _rebalanceInProgress, 0);
            }
        }
    }
}
