namespace Dratavo.MobiControl.Contracts.PublicApi.DeviceGroupSettings
{
    /// <summary>
    /// Represents the configurations for a device group
    /// </summary>
    public class DeviceGroupAdvancedSetting
    {
        /// <summary>
        /// Represents the name of the configuration for a device group
        /// </summary>
        public string SettingName { get; set; }

        /// <summary>
        /// Determines if the configuration for a device group is inherited from upstream device groups
        /// </summary>
        public bool IsInherited { get; set; }

        /// <summary>
        /// The device group that this configuration is being inherited from
        /// </summary>
        public string InheritsFrom { get; set; }
    }
}
