namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;
using System.Collections.Generic;

/// <summary>
/// Event for participants added to RoomId. RequesterId has meaning only when IsTransfer is true, so
/// it may be null on an ordinary add.
/// </summary>
public class RoomParticipantAddedEvent : RoomMessage
{
    /// <summary>
    /// Participants
    /// </summary>
    public IEnumerable<Guid> Participants { get; set; } = null!;

    /// <summary>
    /// If true, the new participants are joining the room via a transfer.
    /// </summary>
    public bool IsTransfer { get; set; }

    /// <summary>
    /// If IsTransfer is set, this is the id of the user that requested the transfer.
    /// </summary>
    public Guid? RequesterId { get; set; }
}
