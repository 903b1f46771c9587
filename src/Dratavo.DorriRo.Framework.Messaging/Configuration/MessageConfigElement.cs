using System.Configuration;

namespace Dratavo.DorriRo.Framework.Messaging.Configuration
{
    /// <summary>
    /// A message name and the comma-separated names of the transports it goes to; none keeps the
    /// message local.
    /// </summary>
    public class MessageConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("transports", IsRequired = false, DefaultValue = "")]
        public string Transports
        {
            get => (string)this["transports"];
            set => this["transports"] = value;
        }
    }
}
