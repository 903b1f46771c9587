using System.Runtime.Serialization;

using Dratavo.DorriRo.Framework.MobiControl.Client.Models;

namespace Dratavo.DorriRo.Service.Contracts.Chat
{
    /// <summary>
    /// The chat settings of the product as handed to the device-management server
    /// </summary>
    [DataContract]
    public class ChatConfiguration
    {
        /// <summary>
        /// Whether chat is switched on
        /// </summary>
        [DataMember(Name = "isEnabled")]
        public bool IsEnabled { get; set; }

        /// <summary>
        /// Whether support requests are switched on
        /// </summary>
        [DataMember(Name = "isSrEnabled")]
        public bool IsSrEnabled { get; set; }

        /// <summary>
        /// The channels a support request may use
        /// </summary>
        [DataMember(Name = "supportChannel")]
        public McChatSupportChannel SupportChannel { get; set; }
    }
}
