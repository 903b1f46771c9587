/*
 * Announces the participant ids of a chat room.
 */
using System;
using System.Collections.Generic;

namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Chat;

public class ChatRoomUsersEvent : MellerexMessage
{
    public Guid RoomId { get; set; }
    public IEnumerable<Guid> Participants { get; set; }

}
