using System.Configuration;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    /// <summary>
    /// A named end point, read from an entry of the "restApis" section or built in code.
    /// </summary>
    public class EndPointConfigElement : ConfigurationElement, IEndPointConfig
    {
        [ConfigurationProperty("name", IsRequired = true, IsKey = true)]
        public string Name
        {
            get => (string)this["name"];
            set => this["name"] = value;
        }

        [ConfigurationProperty("path", IsRequired = true)]
        public string Path
        {
            get => (string)this["path"];
            set => this["path"] = value;
        }
    }
}
