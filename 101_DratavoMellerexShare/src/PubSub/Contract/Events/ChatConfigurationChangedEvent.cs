/*
 * Event carrying the new ad hoc and support request chat switches.
 */
namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class ChatConfigurationChangedEvent : BaseEvent
{
    public bool IsAdhocEnabled { get; set; }

    public bool IsSupportRequestEnabled { get; set; }
}
