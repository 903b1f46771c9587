using System.Runtime.Serialization;

using ComponentModel = System.ComponentModel;

using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    /// <summary>
    /// Messaging settings, read from the system settings.
    /// </summary>
    [DataContract]
    public class MessagingConfig
    {
        /// <summary>
        /// When off, published messages reach only the handlers of the publishing messenger.
        /// </summary>
        [ComponentModel.DefaultValue(true)]
        [ConfigurationSetting("Messaging.TransportsEnabled")]
        [DataMember(Name = "transportsEnabled")]
        public bool TransportsEnabled { get; set; } = true;
    }
}
