namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;
using System.Collections.Generic;

/// <summary>
/// Event that lists the participants removed from RoomId. The list is declared non-null.
/// </summary>
public class RoomParticipantRemovedEvent : RoomMessage
{
    /// <summary>
    /// Participants
    /// </summary>
    public IEnumerable<Guid> Participants { get; set; } = null!;

    /// <summary>
    /// If true, the participants are leaving the room via a transfer.
    /// </summary>
    public bool IsTransfer { get; set; }

    /// <summary>
    /// Id of the user that requested the removal.
    /// </summary>
    public Guid? RequesterId { get; set; }
}
