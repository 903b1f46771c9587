/*
 * Record of connection and timing settings that the configuration binder fills by the keys named
 * in ConfigurationKeyName rather than by the property names; any key missing from the source
 * leaves the zero or empty-array default.
 */
using Microsoft.Extensions.Configuration;

namespace Application.Core.Options.ServerConfigs
{
    public record LandanixConfig
    {
        public const string NAME = "landanixCfg";

        [ConfigurationKeyName("commConnectType")] public int CommConnectType { get; set; } = 0;
        /// <summary>
        /// This is filled from msgResponseTimeout, so a key spelled like the property would not set
        /// it.
        /// </summary>
        [ConfigurationKeyName("msgResponseTimeout")] public int MessageResponseTimeout { get; set; } = 0;
        [ConfigurationKeyName("publicServerAddress")] public string[] PublicServerAddress { get; set; } = Array.Empty<string>();
        [ConfigurationKeyName("pulseMsgTimeout")] public int PulseMessageTimeout { get; set; } = 0;
        [ConfigurationKeyName("reconnectAttemptFrequency")] public int ReconnectAttemptFrequency { get; set; } = 0;
        [ConfigurationKeyName("reconnectAttemptTimeout")] public int ReconnectAttemptTimeout { get; set; } = 0;
    }
}
