/*
 * Event announcing the room's new owner by user id, alongside the inherited RoomId.
 */
namespace Dratavo.DorriRo.LiveSupport.Share.Model.UniversalMessages.Room;

using System;

public class RoomOwnerChangedEvent : RoomMessage
{
    /// <summary>
    /// Owner userId
    /// </summary>
    public Guid UserId { get; set; }
}
