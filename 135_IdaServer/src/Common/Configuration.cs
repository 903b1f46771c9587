/*
 * Holds two settable configuration roots: a global one and an application one.
 */
using Microsoft.Extensions.Configuration;

namespace Ida.Server.Common
{
    public class Configuration
    {
        public IConfigurationRoot GlobalConfiguration { get; set; }

        public IConfigurationRoot AppConfiguration { get; set; }
    }
}
