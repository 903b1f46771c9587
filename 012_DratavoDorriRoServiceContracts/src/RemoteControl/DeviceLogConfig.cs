using System.ComponentModel;
using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Device log configuration.
    /// </summary>
    [DataContract]
    public class DeviceLogConfig
    {
        /// <summary>
        /// The type of specific logs to be retrieved from the device.
        /// </summary>
        [DataMember(Name = "reportType")]
        [ConfigurationSetting("DeviceLogConfig.ReportType")]
        [DefaultValue((byte)1)]
        public byte ReportType { get; set; }

        /// <summary>
        /// Gets or sets the comma seperated log categories that needs to be collected in log dump.
        /// </summary>
        [DataMember(Name = "dumpLogsCategories")]
        [ConfigurationSetting("DeviceLogConfig.DumpLogsCategories", UserAccessSetting = UserAccessTypes.ReadOnly)]
        [DefaultValue("")]
        public string? DumpLogsCategories { get; set; }
    }
}
