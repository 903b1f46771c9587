/*
 * Event carrying all three of a user's preference switches at once, since none of them can be left
 * unset.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class UserPreferenceChangedEvent : BaseEvent
{
    public Guid UserId { get; set; }

    public bool RemoveRcSessionOnBrowserClosure { get; set; }

    public bool MuteSupportRequestNotifications { get; set; }

    public bool SupportRequestDynamicUpdate { get; set; }
}
