using System.ComponentModel;
using System.Runtime.Serialization;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.Device
{
    /// <summary>
    /// The device service's settings. McVersion and DeviceDetailsBaseUrl are filled in from the
    /// default device server when the settings are read.
    /// </summary>
    [DataContract]
    public class DeviceServiceConfig
    {
        /// <summary>The most devices a name search returns.</summary>
        [DefaultValue(50)]
        [ConfigurationSetting("Device.DeviceSearchResultsMax")]
        [DataMember(Name = "deviceSearchResultsMax")]
        public int DeviceSearchResultsMax { get; set; } = 50;

        /// <summary>The most devices one page of a paged search takes.</summary>
        [DefaultValue(100)]
        [ConfigurationSetting("Device.DeviceTakeResultsMax")]
        [DataMember(Name = "deviceTakeResultsMax")]
        public int DeviceTakeResultsMax { get; set; } = 100;

        /// <summary>The device details page of the device server, relative to its base URL; {0} is the device id.</summary>
        [ConfigurationSetting("Device.DeviceDetailsUrlTemplate")]
        [DataMember(Name = "deviceDetailsUrlTemplate")]
        public string DeviceDetailsUrlTemplate { get; set; }

        [DataMember(Name = "deviceDetailsBaseUrl")]
        public string DeviceDetailsBaseUrl { get; set; }

        [DataMember(Name = "mcVersion")]
        public string McVersion { get; set; }
    }

    /// <summary>
    /// The device check-in settings.
    /// </summary>
    [DataContract]
    public class DeviceCheckinConfiguration
    {
        /// <summary>A device is checked in at most once in this many seconds unless the throttle is overridden.</summary>
        [DefaultValue(300)]
        [ConfigurationSetting("Device.CheckinFrequencyInSeconds")]
        [DataMember(Name = "checkinFrequencyInSeconds")]
        public int CheckinFrequencyInSeconds { get; set; } = 300;
    }

    /// <summary>
    /// The device server instance the user's last device search ran on.
    /// </summary>
    [DataContract]
    public class DeviceSearchConfiguration
    {
        /// <summary>The instance value that stands for the default device server.</summary>
        public const string DefaultInstance = "0";

        [ConfigurationSetting("Device.RecentMcConnectionId", UserAccessSetting = UserAccessTypes.User)]
        [DataMember(Name = "recentMcConnectionId")]
        public string RecentMcConnectionId { get; set; }
    }
}
