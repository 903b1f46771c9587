using System.Collections.Generic;
using Dratavo.DorriRo.Framework.Configuration;

namespace Dratavo.DorriRo.Service.Account.RestApi.Models
{
    /// <summary>
    /// The service targets of tickets, in hours by priority, and what the caller may do with them.
    /// </summary>
    public class ServiceLevelAgreementConfig
    {
        [ConfigurationSetting("ServiceLevelAgreementConfig.ServiceTargetsInHours")]
        public Dictionary<string, double> ServiceTargetsInHours { get; set; }

        public IEnumerable<string> AllowableActions { get; set; }
    }
}
