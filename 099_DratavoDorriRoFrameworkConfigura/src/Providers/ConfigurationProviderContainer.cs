/*
 * Holds the injected configuration providers and picks the one that matches a given group id.
 */
using System.Collections.Generic;
using System.Linq;

namespace Dratavo.DorriRo.Framework.Configuration.Providers
{
    public class ConfigurationProviderContainer : IConfigurationProviderContainer
    {
        public ConfigurationProviderContainer(IEnumerable<IConfigurationProvider> configurationProviders)
        {
            ConfigurationProviders = configurationProviders;
        }

        private IEnumerable<IConfigurationProvider> ConfigurationProviders { get; set; }

        public IConfigurationProvider GetConfigurationProvider(int groupId)
        {
            // First throws InvalidOperationException when no provider has the id; if several
            // match, the earliest in enumeration order is returned.
            return ConfigurationProviders.First(x => x.GroupId == groupId);
        }
    }
}
