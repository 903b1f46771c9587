using System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Contains the configuration for RC sessions.
    /// </summary>
    public class RCSessionConfig
    {
        /// <summary>
        /// The frequency (in minutes) of the orphan RC sessions cleanup operations.
        /// </summary>
        [ConfigurationSetting("RcSessionConfig.DeleteOrphanSessionsIntervalMinutes")]
        [DefaultValue(10)]
        public int DeleteOrphanSessionsIntervalMinutes { get; set; }
    }
}
