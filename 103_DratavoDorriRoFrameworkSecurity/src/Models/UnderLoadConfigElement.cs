/*
 * Configuration element exposing two optional integer attributes, a minimum and a maximum delay in
 * seconds.
 */
using System.Configuration;
using System.Diagnostics.CodeAnalysis;

namespace Dratavo.DorriRo.Framework.Security.Models
{
    [ExcludeFromCodeCoverage]
    public class UnderLoadConfigElement : ConfigurationElement
    {
        [ConfigurationProperty("minDelayInSeconds", DefaultValue = 0, IsRequired = false)]
        public int MinDelayInSeconds
        {
            // Reads through the base indexer, which yields the declared default 0 when the
            // attribute is missing.
            get => (int)this["minDelayInSeconds"];
            set => this["minDelayInSeconds"] = value;
        }

        [ConfigurationProperty("maxDelayInSeconds", DefaultValue = 0, IsRequired = false)]
        public int MaxDelayInSeconds
        {
            get => (int)this["maxDelayInSeconds"];
            set => this["maxDelayInSeconds"] = value;
        }
    }
}
