using Dratavo.MobiControl.Enums.Logs;
using System.Collections.Generic;

namespace Dratavo.MobiControl.Contracts.PublicApi.Logs
{
    /// <summary>
    /// Represents the available agent log types
    /// </summary>
    public class AvailableAgentLogTypes
    {
        /// <summary>
        /// Returns a list of the available agent log types
        /// </summary>
        public IEnumerable<AgentLogType> AgentLogTypes { get; set; }
    }
}
