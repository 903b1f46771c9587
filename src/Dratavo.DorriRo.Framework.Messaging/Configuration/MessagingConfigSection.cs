using System.Configuration;

namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    /// <summary>
    /// The "messaging" section: the transports each listed message goes to. A message not listed
    /// goes to every transport.
    /// <code>
    /// &lt;messaging&gt;
    ///   &lt;messages&gt;
    ///     &lt;add name="Host.Ping" transports="rest" /&gt;
    ///   &lt;/messages&gt;
    /// &lt;/messaging&gt;
    /// </code>
    /// </summary>
    public class MessagingConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("messages", IsRequired = false)]
        public MessageConfigCollection Messages
        {
            get => (MessageConfigCollection)this["messages"];
            set => this["messages"] = value;
        }
    }
}
