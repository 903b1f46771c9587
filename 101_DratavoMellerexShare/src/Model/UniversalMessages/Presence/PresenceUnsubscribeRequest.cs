using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Presence
{
    /// <summary>
    /// Unsubscribes from the specified users' changes
    /// </summary>
    public class PresenceUnsubscribeRequest : MellerexMessage
    {
        public IEnumerable<Guid> Pids { get; set; }
    }
}
