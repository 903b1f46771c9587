using System.ComponentModel;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.SignalR
{
    /// <summary>
    /// Settings of the live-data service.
    /// </summary>
    public class SignalRConfiguration
    {
        /// <summary>
        /// Seconds a short-term password stays valid after it was issued.
        /// </summary>
        [ConfigurationSetting("SignalR.PasswordTimeout")]
        [DefaultValue(10)]
        public int PasswordTimeout { get; set; }
    }
}
