using System.Runtime.Serialization;

using ComponentModel = System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Client.Models
{
    /// <summary>
    /// How hosts ping and when they count as gone; read from the system settings.
    /// </summary>
    [DataContract]
    public class HostConfig
    {
        /// <summary>
        /// A host is active for this long after its last ping.
        /// </summary>
        [ComponentModel.DefaultValue(300)]
        [ConfigurationSetting("Host.ActiveTimeoutInSeconds")]
        [DataMember(Name = "activeTimeoutInSeconds")]
        public int ActiveTimeoutInSeconds { get; set; }

        [ComponentModel.DefaultValue(60)]
        [ConfigurationSetting("Host.PingIntervalInSeconds")]
        [DataMember(Name = "pingIntervalInSeconds")]
        public int PingIntervalInSeconds { get; set; }

        /// <summary>
        /// How long a stopping host waits for its stop message to go out.
        /// </summary>
        [ComponentModel.DefaultValue(5)]
        [ConfigurationSetting("Host.HostStoppedMessageTimeoutInSeconds")]
        [DataMember(Name = "hostStoppedMessageTimeoutInSeconds")]
        public int HostStoppedMessageTimeoutInSeconds { get; set; }
    }
}
