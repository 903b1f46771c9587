/*
 * Event carrying the id and new name of an updated profile.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events.Profiles;

public class ProfileUpdatedEvent : BaseEvent
{
    public Guid Id { get; set; }

    public string Name { get; set; }
}
