using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceGroupSettings
{
    /// <summary>
    /// Resource containing all configured settings for a device group as a list of DeviceGroupAdvancedSettingResource resources
    /// </summary>
    public class DeviceGroupAdvancedSettingsStatus
    {
        /// <summary>
        /// List of DeviceGroupAdvancedSettingResource resources representing all settings for a device group
        /// </summary>
        public IEnumerable<DeviceGroupFamilyAdvancedSetting> GroupSettings { get; set; }

    }
}
