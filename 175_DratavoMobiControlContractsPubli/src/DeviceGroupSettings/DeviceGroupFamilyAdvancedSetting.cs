using System.Collections.Generic;
using Dratavo.MobiControl.Enums;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceGroupSettings
{
    /// <summary>
    /// Represents all the configurations for a device group
    /// </summary>
    public class DeviceGroupFamilyAdvancedSetting
    {
        /// <summary>
        /// Represents the device family for the device group
        /// </summary>
        public DeviceFamily TargetFamily { get; set; }

        /// <summary>
        /// Represents all the configurations for a device group.
        /// </summary>
        public IEnumerable<DeviceGroupAdvancedSetting> GroupAdvancedSettings { get; set; }

    }
}
