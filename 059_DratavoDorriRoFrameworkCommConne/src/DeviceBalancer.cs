using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Dratavo.DorriRo.Framework.CommConnections.LandanixClient.Models;

namespace Dratavo.DorriRo.Framework.CommConnections.LandanixClient
{
    /// <summary>
    /// Balance LANDANIX devices approximately
    /// </summary>
    public class DeviceBalancer
    {
        private static readonly string[] Priorities = { "high", "med", "low" };
        private readonly ICollection<BalancingData> _balancingDatas;
        private static readonly ILog Logger = LogManager.GetLogger(typeof(DeviceBalancer));

        /// <summary>
        ///     constructor for Device Balancer
        /// </summary>
        /// <param name="balancingDatas"> collection of datas for balancing </param>
        public DeviceBalancer(ICollection<BalancingData> balancingDatas)
        {
            _balancingDatas = balancingDatas ?? throw new ArgumentNullException(nameof(balancingDatas));
            // Missing shares are filled in before any Rebalance call, so Rebalance only reads
            // percentages.
            EvaluateDeviceBalancingPercentages();
        }

        /// <summary>
        /// rebalance the devices among LANDANIX servers based on an algorithm
        /// </summary>
        /// <param name="tolerablePercentage">valid sacrifice percentage</param>
        /// <param name="maxToDisconnect">allowed amount of devices to be rejected, to avoid backlash</param>
        /// <returns>finished balancing or not</returns>
        public bool Rebalance(float tolerablePercentage, int maxToDisconnect)
        {
            //if there is no online LANDANIX server or no device on them, balancing should not take place
            var onlineCount = _balancingDatas.Count(s => s.Online && s.DeviceBalancingPercentage > 0);
            var totalDevices = _balancingDatas
                .Where(s => s.Online && s.DeviceBalancingPercentage > 0)
                .Sum(s => s.DeviceCount);
            // A server counts as online here only if its share is above zero, so offline shares
            // are spread over these servers alone.
            if (onlineCount <= 0 || totalDevices <= 0)
            {
                Logger.Debug("There is either no LANDANIX or device is online to perform LANDANIX device balancing.");
                return false;
            }

            //calculate unfulfilled percentage by offline servers
            var offlinePercentageSum = _balancingDatas
                .Where(s => !s.Online)
                .Sum(s => s.DeviceBalancingPercentage ?? 0);
            // Offline shares are split evenly among the online servers. For example, 20% offline
            // across two online servers adds 10% to each.
            var averagePercentageFromOffline = offlinePercentageSum != 0 ? offlinePercentageSum / onlineCount : 0;

            foreach (var data in _balancingDatas)
            {
                //if landanix offline, set lowest priority and move on with next landanix
                if (!data.Online || data.DeviceBalancingPercentage <= 0)
                {
                    data.BalancedPriority = BalancedPriorityType.Low;
                    continue;
                }

                var currentLoadPercentage = data.DeviceBalancingPercentage ?? 0;
                var expectedLoadPercentage = currentLoadPercentage + averagePercentageFromOffline;
                // For example, 200 devices at an expected 40% gives a target of 80. Midpoints
                // round away from zero.
                var expectedLoad = Convert.ToInt32(Math.Round(totalDevices * expectedLoadPercentage / 100,
                    MidpointRounding.AwayFromZero));
                if (data.DeviceCount > expectedLoad)
                {
                    // A server over its target is ranked median, but it only gets a disconnect
                    // count when the excess is beyond the tolerance. With a target of 80 and a 10%
                    // tolerance, it needs more than 8 extra devices, and the count is then capped
                    // at maxToDisconnect.
                    data.BalancedPriority = BalancedPriorityType.Median;
                    //calculate deviation from expected to decide devices to be disconnected
                    var deviation = data.DeviceCount - expectedLoad;
                    //if deviation is larger than allowed tolerable percentage, current landanix should unload some devices
                    if (deviation > Math.Round(expectedLoad * tolerablePercentage / 100,
                            MidpointRounding.AwayFromZero))
                        data.DeviceToDisconnect = Math.Min(deviation, maxToDisconnect);
                }
                else
                {
                    data.BalancedPriority = BalancedPriorityType.High;
                }
            }

            // Balancing is reported only when at least one server is below its target to take
            // devices and some server has devices to disconnect.
            var hasLandanixToDisconnect = _balancingDatas
                                         .Count(s => s.BalancedPriority == BalancedPriorityType.High) != 0 &&
                                     _balancingDatas.Sum(s => s.DeviceToDisconnect) != 0;
            if (!hasLandanixToDisconnect)
                Logger.Debug("There is no need to balance LANDANIX devices.");
            return hasLandanixToDisconnect;
        }

        /// <summary>
        /// grouping servers by their priorities
        /// </summary>
        /// <returns>grouped servers</returns>
        public Dictionary<string, string[]> GetServerPriorities()
        {
            // The cast turns each priority value into an index into Priorities, so the enum values
            // must run 0, 1, 2 in high, med, low order.
            return _balancingDatas.GroupBy(b => b.BalancedPriority)
                .ToDictionary(g => Priorities[(int)g.Key], g => g.SelectMany(b => b.ServerAddresses).ToArray());
        }

        /// <summary>
        /// Runs once from the constructor and writes into the caller's items. Servers with no share
        /// set split the leftover share equally. For example, 40, null and null become 40, 30 and
        /// 30.
        /// </summary>
        private void EvaluateDeviceBalancingPercentages()
        {
            // check overall balancing percentage
            var totalPercentage = _balancingDatas.Sum(d => d.DeviceBalancingPercentage);
            // Nulls are skipped when summing, so only explicitly set shares count toward the 100%
            // limit.
            if (totalPercentage > 100)
                throw new InvalidOperationException(
                    "Invalid balancing configuration, overall device balancing percentage should not exceed 100%");

            // calculate devices without setting balancing percentage
            var countNoPercentage = _balancingDatas.Count(s => !s.DeviceBalancingPercentage.HasValue);
            foreach (var data in _balancingDatas)
                if (!data.DeviceBalancingPercentage.HasValue)
                    data.DeviceBalancingPercentage = (100 - totalPercentage) / countNoPercentage;
        }
    }
}
