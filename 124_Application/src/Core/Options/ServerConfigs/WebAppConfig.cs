/*
 * Web app settings bound by the keys WebAppId, Config and Send; absent keys leave 0, an empty
 * string and false.
 */
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs
{
    public record WebAppConfig
    {
        public const string NAME = "webAppCfg";

        [ConfigurationKeyName("WebAppId")] public int WebAppId { get; set; } = 0;

        [ConfigurationKeyName("Config")] public string Config { get; set; } = "";

        [ConfigurationKeyName("Send")] public bool Send { get; set; }
    }
}
