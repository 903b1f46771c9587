/*
 * Event carrying the id and name of a created profile.
 */
using System;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events.Profiles;

public class ProfileCreatedEvent : BaseEvent
{
    public Guid Id { get; set; }

    public string Name { get; set; }
}
