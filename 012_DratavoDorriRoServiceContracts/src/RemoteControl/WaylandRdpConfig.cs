using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Contracts.RemoteControl
{
    /// <summary>
    /// Login details for wayland RDP Session
    /// </summary>
    [DataContract]
    public class WaylandRdpConfig
    {
        /// <summary>
        /// Wayland RDP Session login Username.
        /// </summary>
        [ConfigurationSetting("LinuxWaylandRDP.UserName")]
        public string? UserName { get; set; }

        /// <summary>
        /// Wayland RDP Session login Password.
        /// </summary>
        [ConfigurationSetting("LinuxWaylandRDP.Password")]
        public string? Password { get; set; }
    }
}
