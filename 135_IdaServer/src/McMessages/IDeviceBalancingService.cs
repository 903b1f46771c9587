/*
 * Contract for balancing device connections by disconnecting a given number of devices, using
 * per-key string priority lists.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ida.Server.McMessages
{
    interface IDeviceBalancingService
    {
        Task BalanceDeviceConnections(int devicesToDisconnect, Dictionary<string, string[]> priorities);
    }
}
