/*
 * Message body holding a Pids collection of Guids, with no validation attributes.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Presence
{
    public class PresenceGetStatesRequest : MellerexMessage
    {
        public IEnumerable<Guid> Pids { get; set; }
    }
}
