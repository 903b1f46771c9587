/*
 * Account data for one device: a user hash, a nullable flag for a user holding multiple devices,
 * and the accounts available.
 */
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi
{
    public class DeviceAppleVppInfo
    {
        public string ItunesUserHash { get; set; }

        public bool? MultipleDevicesHoldByUser { get; set; }

        public IEnumerable<AppleVppAccountInfo> AvailableAccounts { get; set; }
    }
}
