/*
 * Event carrying the whole support request object after a change.
 */
using Dratavo.Mellerex.Share.Model.SupportRequest;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class SupportRequestChangedEvent : BaseEvent
{
    public SupportRequest SupportRequest { get; set; }
}
