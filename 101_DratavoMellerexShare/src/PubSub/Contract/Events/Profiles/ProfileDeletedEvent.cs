/*
 * Event carrying only the id of a deleted profile.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events.Profiles;

public class ProfileDeletedEvent : BaseEvent
{
    public Guid Id { get; set; }
}
