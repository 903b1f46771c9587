using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Ida.Server.Services
{
    interface IDeviceConfigurationRepository
    {
        Task<IReadOnlyDictionary<string, BatteryDecommissionStatus>> GetBatteryDecomissionStatus(IEnumerable<string> batteryIds);
        IAsyncEnumerable<DeviceConfig> GetConfigs();
        /// <summary>
        /// landanixId is a byte, so it ranges from 0 to 255; entries stream asynchronously.
        /// </summary>
        IAsyncEnumerable<DeviceMapEntry> GetDeviceConfigMap(byte landanixId);
        Task<DateTime> GetDeviceMapLastUpdateTime();
    }
}
