using Dratavo.Api.Metadata;
using Dratavo.MobiControl.Contracts.PublicApi.SystemConfiguration;

namespace Dratavo.MobiControl.Contracts.PublicApi.Controllers
{
    /// <summary>
    /// Represents a public API for system configuration
    /// </summary>
    [RoutePrefix("systemconfiguration")]
    [Authorize]
    public interface ISystemConfigurationController
    {
        /// <summary>
        /// Provides syslog configuration.
        /// </summary>
        /// <returns>The specified system configuration syslog configuration.</returns>
        [HttpGet]
        [Route("syslog")]
        SyslogConfiguration GetSyslogConfiguration();

        /// <summary>
        /// Updates syslog configuration.
        /// </summary>
        /// <param name="configuration">The syslog configuration.</param>
        /// <returns>The response confirming the update.</returns>
        [HttpPut]
        [Route("syslog")]
        SyslogConfiguration UpdateSyslogConfiguration([FromBody] SyslogConfiguration configuration);

        /// <summary>
        /// Deletes all syslog configuration.
        /// </summary>
        [HttpDelete]
        [Route("syslog")]
        void DeleteAllSyslogConfiguration();

        /// <summary>
        /// Tests the syslog connection.
        /// </summary>
        /// <param name="syslogConfigurationTest">The current syslog configuration.</param>
        /// <returns>The response confirming the test.</returns>
        [HttpPost]
        [Route("syslog/tests")]
        SyslogConfigurationTest TestSyslogConnection([FromBody] SyslogConfigurationTest syslogConfigurationTest);
    }
}
