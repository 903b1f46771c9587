using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Presence
{
    /// <summary>
    /// Subscribes to the specified users' changes.
    /// Or sets the presence subscription according to this request (in case of reset = true)
    /// </summary>
    public class PresenceSubscribeRequest : MellerexMessage
    {
        public bool Reset { get; set; }
        public IEnumerable<Guid> Pids { get; set; }
    }
}
