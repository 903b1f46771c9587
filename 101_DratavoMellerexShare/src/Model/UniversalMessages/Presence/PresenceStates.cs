/*
 * Message body returning a collection of presence data entries, with no validation attributes of
 * its own.
 */
using Dratavo.Mellerex.Share.Model.Presence;
using Dratavo.Mellerex.Share.Model.UniversalMessages;
using System.Collections.Generic;

namespace Dratavo.Mellerex.Share.Model.UniversalMessages.Presence
{
    public class PresenceStates : MellerexMessage
    {
        public IEnumerable<PresenceData> States { get; set; }
    }
}
