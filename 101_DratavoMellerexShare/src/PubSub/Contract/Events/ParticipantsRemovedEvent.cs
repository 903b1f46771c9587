/*
 * Event listing the removed participants as common user entities.
 */
using System.Collections.Generic;
using Dratavo.Mellerex.Share.Model.Users;

namespace Dratavo.Mellerex.Share.PubSub.Contract.Events;

public class ParticipantsRemovedEvent : BaseEvent
{
    public IEnumerable<CommonUserEntity> Participants { get; set; }
}
