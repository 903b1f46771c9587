using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// Where one hosted service listens: its name, scheme, port, domain and comma-separated end
    /// points. Read as a section of its own or as an entry of <see cref="ServiceConfigCollection"/>.
    /// </summary>
    public class ServiceConfigSection : ConfigurationSection
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("scheme", IsRequired = false, DefaultValue = "https")]
        public string Scheme
        {
            get => (string)this["scheme"];
            set => this["scheme"] = value;
        }

        [ConfigurationProperty("port", IsRequired = true)]
        public int Port
        {
            get => (int)this["port"];
            set => this["port"] = value;
        }

        [ConfigurationProperty("domain", IsRequired = false, DefaultValue = "")]
        public string Domain
        {
            get => (string)this["domain"];
            set => this["domain"] = value;
        }

        [ConfigurationProperty("endPoint", IsRequired = true)]
        public string EndPoint
        {
            get => (string)this["endPoint"];
            set => this["endPoint"] = value;
        }

        /// <summary>
        /// Delay range used to simulate a service under load; absent means no delay.
        /// </summary>
        [ConfigurationProperty("underLoad", IsRequired = false)]
        public UnderLoadConfigElement UnderLoad
        {
            get => (UnderLoadConfigElement)this["underLoad"];
            set => this["underLoad"] = value;
        }
    }
}
