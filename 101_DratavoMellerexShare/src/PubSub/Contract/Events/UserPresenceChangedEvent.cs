/*
 * Event carrying a batch of presence data entries in one message.
 */
using System.Collections.Generic;
using Dratavo.Mellerex.Share.Model.Presence;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class UserPresenceChangedEvent : BaseEvent
{
    public IEnumerable<PresenceData> States { get; set; }
}
