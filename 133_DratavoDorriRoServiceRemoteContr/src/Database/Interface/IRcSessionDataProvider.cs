using System.Collections.Generic;
using Dratavo.DorriRo.Service.Contracts.RemoteControl;

namespace Dratavo.DorriRo.Service.RemoteControl.Database.Interface
{
    /// <summary>
    /// The store of the remote control sessions that hosts have open.
    /// </summary>
    public interface IRcSessionDataProvider
    {
        IEnumerable<RemoteControlSessionModel> GetSessions();

        /// <summary>
        /// Deletes the sessions whose host no longer runs them.
        /// </summary>
        void DeleteOrphanSessions();
    }
}
