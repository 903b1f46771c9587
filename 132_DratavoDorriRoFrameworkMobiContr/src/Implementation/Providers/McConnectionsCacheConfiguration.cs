/*
 * Exposes one TimeSpan setting bound to a configuration key, starting at one hour (hours 1,
 * minutes 0, seconds 0).
 */
using System;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Framework.MobiControl.Implementation.Providers
{
    public class McConnectionsCacheConfiguration
    {
        [ConfigurationSetting("McConnectionsCacheConfiguration.ConnectionRefreshTimeSpan")]
        public TimeSpan ConnectionRefreshTimeSpan { get; set; } = new TimeSpan(1, 0, 0);        
    }
}
